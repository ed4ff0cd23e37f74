using System;
using System.Data;

namespace RENLEREN.Common.Data
{
    /// <summary>
    /// Plain data holder with no validation in any setter. Any property may be null, zero or false
    /// until a caller fills it. The short fields cannot hold values above 32767.
    /// </summary>
    public class DbColumnInfo
    {
        /// <summary>
        /// O número da coluna (seguindo a ordem definida de campos).
        /// </summary>
        public short ColumnNumber { get; set; }

        /// <summary>
        /// O nome do campo no banco de dados. (Esse nome será covertido para letras maiúsculas no momento da 
        /// serialização, ou seja, voltado pelo método LDataReader.DataToXml).
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// O tipo de dado como declarado no banco de dados.
        /// </summary>
        public string SqlType { get; set; }

        /// <summary>
        /// O tipo do campo (baseado nos tipos genéricos de banco de dados - System.Data.DbType).
        /// </summary>
        public DbType DbType { get; set; }

        /// <summary>
        /// O tipo nativo do dado (String, DateTime, Int32, Blob...).
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// O tamanho máximo do campo.
        /// </summary>
        public short Precision { get; set; }

        /// <summary>
        /// O número de casas decimais do campo.
        /// </summary>
        public short NumericPrecision { get; set; }

        /// <summary>
        /// O número de casas decimais do campo.
        /// </summary>
        public short DecimalPrecision { get; set; }

        /// <summary>
        /// Se o campo é uma chave primária.
        /// </summary>
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// Se o campo é obrigatório (ou seja, não aceita valores nulos).
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Se o campo é do tipo auto-incremento.
        /// </summary>
        public bool IsAutoIncrement { get; set; }



        /// <summary>
        /// Qual o valor padrão do campo, caso ele não possa ser nulo e não tenha sido informado
        /// algum valor.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// A descrição do campo.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Lets debugger views and string joins show the column name. Returns null when ColumnName
        /// was never set.
        /// </summary>
        public override string ToString()
        {
            return ColumnName;
        }
    }
}
