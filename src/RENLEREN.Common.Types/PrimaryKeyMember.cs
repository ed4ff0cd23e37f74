/*
 * Holds one primary-key column: its name, current value and DbType. Equality covers all three
 * fields. ToString renders "column = value", formatting the value according to the DbType.
 */
using System;
using System.Data;

namespace RENLEREN.Common.Types
{
    public class PrimaryKeyMember
    {
        /// <summary>
        /// Nome da coluna da chave primária
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// Valor da coluna
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Tipo da coluna da chave primária
        /// </summary>
        public DbType DbType { get; set; }

        #region Override Methods

        public override bool Equals(object obj)
        {
            if (!(obj is PrimaryKeyMember))
                return false;

            PrimaryKeyMember other = (PrimaryKeyMember)obj;
            return
                String.Equals(this.ColumnName, other.ColumnName) &&
                Object.Equals(this.Value, other.Value) &&
                this.DbType == other.DbType;
        }

        /// <summary>
        /// Computes ((91 + name hash) * 7 + value hash) * 7 + DbType hash, using 0 for a null name
        /// or value, which gives the same fields as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = unchecked(13 * 7);
            return (((hashCode + (this.ColumnName == null ? 0 : this.ColumnName.GetHashCode())) * 7
                + (this.Value == null ? 0 : this.Value.GetHashCode())) * 7
                + (this.DbType.GetHashCode()));
        }

        public override string ToString()
        {
            String value = "null";
            if (Value != null)
            {
                // Text-like types and Guid are quoted, date and time types are quoted in a fixed
                // pattern, and other types use ToString.
                switch (DbType)
                {
                    // Binary leaves value as the text "null" even when Value is set.
                    case DbType.Binary:
                        break;
                    case DbType.AnsiString:
                    case DbType.AnsiStringFixedLength:
                    case DbType.Guid:
                    case DbType.String:
                    case DbType.StringFixedLength:
                    case DbType.Xml:
                        value = String.Format("'{0}'", Value);
                        break;
                    case DbType.Date:
                        value = String.Format("'{0:yyyy-MM-dd}'", Value);
                        break;
                    case DbType.DateTime:
                        value = String.Format("'{0:yyyy-MM-dd HH:mm:ss}'", Value);
                        break;
                    case DbType.DateTime2:
                        value = String.Format("'{0:yyyy-MM-dd HH:mm:ss.fff}'", Value);
                        break;
                    case DbType.DateTimeOffset:
                        value = String.Format("'{0:yyyy-MM-dd HH:mm:ss.fff z}'", Value);
                        break;
                    case DbType.Time:
                        value = String.Format("'{0:HH:mm:ss}'", Value);
                        break;
                    // The N format uses the current culture, for example 1234.5 becomes "1,234.50"
                    // under en-US.
                    case DbType.Currency:
                    case DbType.Decimal:
                    case DbType.Double:
                        value = String.Format("{0:N}", Value);
                        break;
                    default:
                        value = Value.ToString();
                        break;
                }
            }

            return String.Format("{0} = {1}", ColumnName, value);
        }

        #endregion Override Methods
    }
}
