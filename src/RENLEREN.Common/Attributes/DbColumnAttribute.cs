using RENLEREN.Common;
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Globalization;
using System.Data;

namespace RENLEREN.Common.Attributes
{
    /// <summary>
    /// At most one DbColumn per property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DbColumn : Attribute
    {
        /// <summary>
        /// O nome que será atribuído ao campo no banco de dados. Se este campo estiver vazio, será inferido o nome da propriedade.
        /// </summary>
        public string ColumnName;

        /// <summary>
        /// O tipo do dado no banco de dados. Se este campo não estiver presente, será
        /// inferido com base no tipo da propriedade.
        /// </summary>
        public string SqlDataType;

        /// <summary>
        /// O espaço em bytes que será alocado para o campo no banco de dados.
        /// </summary>
        public int MaxLength = 0;

        /// <summary>
        /// O número total de dígitos que devem ser mantidos.
        /// </summary>
        public int NumericPrecision = 0;

        /// <summary>
        /// O número de dígitos que devem ser mantidos após o ponto decimal.
        /// </summary>
        public int DecimalPrecision;

        /// <summary>
        /// Indica se este campo faz parte de uma chave primária.
        /// </summary>
        public bool IsPrimaryKey = false;

        /// <summary>
        /// Indica se o preenchimento deste campo é obrigatório.
        /// </summary>
        public bool IsRequired = false;

        /// <summary>
        /// Indica se o campo deve gerar um valor sempre a cada novo registro.
        /// </summary>
        public bool IsAutoIncrement = false;

        /// <summary>
        /// Valor padrão que o campo deve ter, caso ele não seja preenchido.
        /// </summary>
        public object DefaultValue = null;

        /// <summary>
        /// Usado pelo sistema interno para saber se um campo foi especificado no DDL para definir o valor DBNull
        /// </summary>
        public bool HasDefaultValue = false;

        /// <summary>
        /// A descrição do campo (usado na hora em que o ScriptBuilder exporta o arquivo DDL com a descrição do campo.
        /// </summary>
        public string Description = null;

        /// <summary>
        /// Especifica o valor padrão para o campo. Apenas campos numéricos de ponto flutuante terão efetivo este teste.
        /// </summary>
        public string DecimalDefaultValue
        {
            get
            {
                if (DefaultValue != null)
                {
                    // Formats with two decimals in invariant culture, e.g. 3.456 gives "3.46". A
                    // DefaultValue that Convert.ToDecimal cannot handle, such as a TimeSpan,
                    // throws here.
                    return Convert.ToDecimal(DefaultValue).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                }

                return null;
            }
            set
            {
                // Neither default-value setter updates HasDefaultValue; that flag is kept
                // separately.
                if (value == null)
                {
                    DefaultValue = null;
                }
                else
                {
                    // Parsed with invariant culture, so "1.5" stores 1.5m and reads back as
                    // "1.50". This replaces any interval value, since both properties share
                    // DefaultValue.
                    DefaultValue = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Especifica o valor padrão para o campo. Apenas campos do tipo inteiro terão efetivo este teste.
        /// </summary>
        public int IntervalDefaultValue
        {
            get
            {
                // Any non-TimeSpan DefaultValue reads as 0, including a decimal set through
                // DecimalDefaultValue.
                if (DefaultValue is TimeSpan timeSpan)
                {
                    // Retorna TimeSpan.TotalSeconds
                    return Convert.ToInt32(timeSpan.TotalSeconds);
                }
                return 0;
            }
            set
            {
                // Se o valor for menor ou igual a zero, atribui null
                if (value <= 0)
                {
                    // An interval of 0 therefore cannot be stored; a positive value such as 90
                    // becomes 00:01:30.
                    DefaultValue = null;
                }
                else
                {
                    // Converte segundos para TimeSpan
                    DefaultValue = TimeSpan.FromSeconds(value);
                }
            }
        }

        /// <summary>
        /// O tipo do campo segundo os tipos descritos na configuração dos datasets
        /// </summary>
        public DbType DbType
        {
            get
            {
                return _dbType;
            }

            set
            {
                _dbType = value;
                // Any assignment, even DbType.Object, marks the type as explicit; false means the
                // field below was never assigned through this setter.
                DbTypeSpecified = true;

            }
        }

        /// <summary>
        /// Utilizado internamente para sinalizar se o campo foi posto explicitamente no dataset (true)
        /// ou se foi inferido pelo sistema (false).
        /// </summary>
        public bool DbTypeSpecified { get; private set; }


        /// <summary>
        /// Object is the placeholder value while DbTypeSpecified is false.
        /// </summary>
        private DbType _dbType = DbType.Object;
    }
}
