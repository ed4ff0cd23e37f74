/*
 * Defines database column data types and special values that a column can take from a database
 * function instead of a literal.
 */
using RENLEREN.Common.Types.Enums;
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common.Types
{
    public class DataBase
    {
        public enum DataTypes
        {
            Int,
            BigInt,
            SmallInt,
            TimeStamp,
            Text,
            Varchar,
            Boolean
        }

        /// <summary>
        /// Each EnumData pairs a SQL expression with a description. None has a null expression and
        /// is what BaseTypes.GetFunctionValue returns for a column with no function set.
        /// </summary>
        public enum FunctionValues
        {
            [EnumData(null, "Nenhum Valor")]
            None,
            [EnumData("CURRENT_DATE", "Data Atual do Banco de Dados")]
            CurrentDate,
            [EnumData("CURRENT_TIMESTAMP", "Data e Hora Atual do Banco de Dados")]
            CurrentTimestamp,
            [EnumData("CLOCK_TIMESTAMP()", "Data e Hora Atual do Banco de Dados (Muda durante a execução do comando)")]
            ClockTimestamp
        }
    }
}
