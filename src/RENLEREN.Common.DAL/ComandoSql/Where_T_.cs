/*
 * Models one WHERE condition over an enum column, or literal SQL text, and renders it with an
 * optional leading AND/OR. Static Format overloads build condition text from a column name and a
 * type name through Helper, while ToString formats from the instance's own fields, either by a
 * literal type name or by its DbType through BancoDados.Cast. Both routes end in TrataNULL, which
 * turns comparisons with NULL into IS / IS NOT.
 */
using System;
using RENLEREN.Common.Attributes;
using static RENLEREN.Common.Types.DataBase;
using System.Data;
using System.Collections.Generic;

namespace RENLEREN.Common.DAL.ComandoSql
{
    public class Where<TColumn> : IWhereEntry
    {
        private List<string> clausulaWhere = new List<string>();
        /// <summary>
        /// Nunhum means no leading AND/OR. The constructors that take a logical operator set it
        /// explicitly instead.
        /// </summary>
        public Where()
        {
            this.LogicalOperator = OperadorLogico.Nunhum;
        }

        /// <summary>
        /// A literal clause. ToString outputs it as given, after the logical operator.
        /// </summary>
        public Where(string literalWhere, OperadorLogico logicalOperator)
            : this()
        {
            this.LiteralWhere = literalWhere;
            this.LogicalOperator = logicalOperator;
        }

        public Where(TColumn pCampo, DbType pType, OperadorRelacional relationalOperator, object value)
            : this()
        {
            Column = pCampo;
            SqlDataType = pType;
            Value1 = value;
            RelationalOperator = relationalOperator;
        }

        public Where(TColumn pCampo, DbType pType, OperadorRelacional relationalOperator, object value, OperadorLogico logicalOperator)
        {
            Column = pCampo;
            SqlDataType = pType;
            Value1 = value;
            RelationalOperator = relationalOperator;
            LogicalOperator = logicalOperator;
        }

        public Where(TColumn pCampo, DbType pType, OperadorRelacional relationalOperator, object value1, object value2, OperadorLogico logicalOperator)
        {
            Column = pCampo;
            SqlDataType = pType;
            Value1 = value1;
            Value2 = value2;
            RelationalOperator = relationalOperator;
            LogicalOperator = logicalOperator;
        }

        public Object Value1 { get; set; }
        public Object Value2 { get; set; }
        public TColumn Column { get; set; }
        public OperadorRelacional RelationalOperator { get; set; }
        public OperadorLogico LogicalOperator { get; set; }
        public DbType SqlDataType { get; set; }
        public string SqlLiteralDataType { get; set; }
        public string LiteralWhere { get; set; }
        /// <summary>
        /// Exposes the column as its enum name.
        /// </summary>
        string IWhereEntry.Column { get { return this.Column.ToString(); } }

        /// <summary>
        /// Optional table or alias prefix. When set, ToString writes "From.Column".
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// The "&lt;&gt;"/"!=" pattern runs first because the "=" pattern would otherwise match the
        /// "=" inside "!=". For example "x&lt;&gt;Null" becomes "x IS NOT Null" and "x = Null"
        /// becomes "x IS Null", with matching that ignores case.
        /// </summary>
        private static string TrataNULL(string pWhere)
        {
            return Common.Helpers.RegexHelper.Replace(
                            Common.Helpers.RegexHelper.Replace(pWhere, @"(\s*(!=|<>)\s*)NULL\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase, " IS NOT ", 1),
                            @"(\s*=\s*)NULL\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase, " IS ", 1);
        }

        public static string Format(DbColumn dbColumn, OperadorRelacional relationalOperator, object value)
        {
            var newValue = value;

            // Varchar values are cut to the column's MaxLength before formatting, but only when
            // MaxLength is positive and the value is not null.
            if (dbColumn.SqlDataType.Equals("varchar", StringComparison.InvariantCultureIgnoreCase) && dbColumn.MaxLength > 0 && value != null)
            {
                newValue = Convert.ToString(newValue).Left(dbColumn.MaxLength);
            }

            return TrataNULL(Format(dbColumn.ColumnName, dbColumn.SqlDataType, relationalOperator, newValue, OperadorLogico.Nunhum));
        }

        public static string Format(DbColumn pCampo, OperadorRelacional relationalOperator, object value, OperadorLogico logicalOperator)
        {
            var newValue = value;

            if (pCampo.SqlDataType.Equals("varchar", StringComparison.InvariantCultureIgnoreCase) && pCampo.MaxLength > 0 && value != null)
            {
                newValue = Convert.ToString(newValue).Left(pCampo.MaxLength);
            }

            return TrataNULL(Format(pCampo.ColumnName, pCampo.SqlDataType, relationalOperator, newValue, logicalOperator));
        }
        public static string Format(string columnName, string sqlDataType, OperadorRelacional relationalOperator, object value)
        {
            return TrataNULL(Format(columnName, sqlDataType, relationalOperator, value, OperadorLogico.Nunhum));
        }
        /// <summary>
        /// The DataTypes name is lowered, e.g. Timestamp becomes "timestamp", to match the type
        /// names Helper.Format checks.
        /// </summary>
        public static string Format(string columnName, DataTypes sqlDataType, OperadorRelacional relationalOperator, object pValor)
        {
            return TrataNULL(Format(columnName, sqlDataType.ToString().ToLower(), relationalOperator, pValor));
        }

        public static string Format(string columnName, DataTypes sqlDataType, OperadorRelacional relationalOperator, object pValor, OperadorLogico pOperadoLogico)
        {
            return TrataNULL(Format(columnName, sqlDataType.ToString().ToLower(), relationalOperator, pValor, pOperadoLogico));
        }

        public static string Format(string columnName, string pTipoCampo, OperadorRelacional relationalOperator, object value, OperadorLogico logicalOperator)
        {
            return Where<TColumn>.Format(columnName, pTipoCampo, relationalOperator, value, null, logicalOperator);
        }
        public static string Format(string columnName, string columnType, OperadorRelacional relationalOperator, object value1, object value2, OperadorLogico logicalOperator)
        {
            // A non-null second value sends the call to the two-value Helper.Format, which accepts
            // only Entre. With Nunhum the text starts with a space, e.g. " idade = 5". With AND it
            // gives "AND idade = 5".
            if (value2 != null)
            {
                return TrataNULL(string.Format("{0} {1}",
                                     (logicalOperator != OperadorLogico.Nunhum) ? Helper.RetornaOperadorLogico(logicalOperator) : string.Empty,
                                     Helper.Format(columnName, columnType, relationalOperator, value1, value2)));
            }
            else
            {
                return TrataNULL(string.Format("{0} {1}", (logicalOperator != OperadorLogico.Nunhum) ? Helper.RetornaOperadorLogico(logicalOperator) : string.Empty, Helper.Format(columnName, columnType, relationalOperator, value1)));
            }
        }

        public override string ToString()
        {
            string fromTabela = string.IsNullOrEmpty(this.From) ? "" : (this.From + ".");

            // When a literal type name is set, the text is formatted through Helper by that name,
            // with spaces around the operator. Otherwise the value is converted by DbType.
            if (!string.IsNullOrEmpty(SqlLiteralDataType))
            {
                if (string.IsNullOrEmpty(this.LiteralWhere))
                    return Where<TColumn>.Format(fromTabela + this.Column.ToString(), SqlLiteralDataType, RelationalOperator, Value1, Value2, LogicalOperator);
                else
                    return string.Format("{0} {1}", (LogicalOperator != OperadorLogico.Nunhum) ? Helper.RetornaOperadorLogico(LogicalOperator) : string.Empty, this.LiteralWhere);
            }
            else
            {
                // For Nunhum this is "", so the clause starts with a space.
                var logicalOperator = Helper.RetornaOperadorLogico(LogicalOperator);
                var clWhere = "";

                if (!string.IsNullOrEmpty(this.LiteralWhere))
                {
                    clWhere = logicalOperator + " " + this.LiteralWhere;
                }
                else if (RelationalOperator == ComandoSql.OperadorRelacional.Entre)
                {
                    // BETWEEN output looks like "AND t.Data BETWEEN  v1 AND v2", with both values
                    // converted by the same DbType.
                    clWhere = logicalOperator + " " + fromTabela + Column + Helper.RetornaOperadorRelacional(RelationalOperator) + " " + BancoDados.Cast.ToDbValue(Value1, this.SqlDataType) + " AND " + BancoDados.Cast.ToDbValue(Value2, this.SqlDataType);
                }
                else
                {
                    // No space is added between column and operator, so Igual gives e.g. "AND
                    // t.Id=5". IN keeps its own spaces: "AND t.Id IN (...)".
                    clWhere = logicalOperator + " " + fromTabela + Column + Helper.RetornaOperadorRelacional(RelationalOperator) + BancoDados.Cast.ToDbValue(Value1, this.SqlDataType);
                }

                return TrataNULL(clWhere);
            }
        }
    }
}
