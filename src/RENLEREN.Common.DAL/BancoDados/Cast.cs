using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace RENLEREN.Common.DAL.BancoDados
{
    /// <summary>
    /// Two families: To* read database values and map DBNull to null, 0 or a default; ToDb* write
    /// values as SQL literal text.
    /// </summary>
    public class Cast
    {
        public static string ToNullableString(object valor)
        {
            if (Convert.IsDBNull(valor))
                return null;

            return Convert.ToString(valor);
        }

        public static int? ToNullableInt32(object valor)
        {
            if (Convert.IsDBNull(valor))
                return null;

            return Convert.ToInt32(valor);
        }

        public static long? ToNullableInt64(object valor)
        {
            if (Convert.IsDBNull(valor))
                return null;

            return Convert.ToInt64(valor);
        }

        public static DateTime? ToNullableDateTime(object valor)
        {
            if (Convert.IsDBNull(valor))
                return null;

            return Convert.ToDateTime(valor);
        }

        public static object ToNullableObject(object valor)
        {
            if (Convert.IsDBNull(valor))
                return null;
            else
                return valor;
        }

        public static string ToString(object valor)
        {
            // DBNull gives null; any other non-string value fails the direct cast with
            // InvalidCastException.
            if (Convert.IsDBNull(valor))
                return null;
            else
                return (string)valor;
        }

        public static Int16 ToInt16(object valor)
        {
            // DBNull becomes 0, indistinguishable from a stored zero; use the ToNullable* methods
            // when that matters.
            if (Convert.IsDBNull(valor))
                return 0;
            else
                return Convert.ToInt16(valor);
        }

        public static Int32 ToInt32(object valor)
        {
            if (Convert.IsDBNull(valor))
                return 0;
            else
                return Convert.ToInt32(valor);
        }

        public static Int64 ToInt64(object valor)
        {
            if (Convert.IsDBNull(valor))
                return 0;
            else
                return Convert.ToInt64(valor);
        }

        public static bool ToBoolean(object valor)
        {
            if (Convert.IsDBNull(valor))
                return false;
            else
                return Convert.ToBoolean(valor);
        }

        public static bool ToBoolean(object valor, bool defaultValue)
        {
            // Unlike the one-argument overload, a plain null also yields defaultValue.
            if (Convert.IsDBNull(valor) || valor == null)
                return defaultValue;
            else
                return Convert.ToBoolean(valor);
        }

        public static DateTime ToDateTime(object valor)
        {
            // DBNull maps to DateTime.MinValue.
            if (Convert.IsDBNull(valor))
                return DateTime.MinValue;
            else
                return Convert.ToDateTime(valor);
        }

        public static int ToInt32(object valor, int defaultValue)
        {
            if (Convert.IsDBNull(valor))
                return defaultValue;
            else
                return Convert.ToInt32(valor);
        }

        public static double ToDouble(object valor, double defaultValue)
        {
            if (Convert.IsDBNull(valor))
                return defaultValue;
            else
                return Convert.ToDouble(valor);
        }

        public static decimal ToDecimal(object valor)
        {
            return ToDecimal(valor, 0);
        }

        public static decimal ToDecimal(object valor, decimal defaultValue)
        {
            if (Convert.IsDBNull(valor))
                return defaultValue;
            else
                return Convert.ToDecimal(valor);
        }

        public static string ToDbVarchar(object valor)
        {
            return ToDbVarchar(valor, 0);
        }

        /// <summary>
        /// Returns a single-quoted literal with quotes doubled, or the word null; "o'b" gives
        /// 'o''b'. A tamanho of 0 or less means no length limit; a larger value cuts the escaped
        /// text to that length.
        /// </summary>
        public static string ToDbVarchar(object valor, int tamanho)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
            {
                return "null";
            }

            // Caso o valor informado seja do tipo array de string
            if (valor is string[])
            {
                // Each element is formatted without a length limit, so {"a","b"} gives "('a',
                // 'b')".
                return "(" + string.Join(", ", from string x in (valor as string[]) select Cast.ToDbVarchar(x)) + ")";
            }
            else if (valor is IList)
            {
                // Caso nenhum item tenha sido informado, retorna o valor null
                if (valor == null || ((IList)valor).Count == 0)
                {
                    return "Null";
                }

                // Lista com a string formatada dos valores informados
                List<string> lstParam = new List<string>();

                // Percorre cada item para formatar com seu respectivo tipo de dados
                foreach (object item in ((IList)valor))
                {
                    // Elements of other lists are formatted as text too, so a List<int> of 1 and 2
                    // gives "('1', '2')".
                    lstParam.Add(Cast.ToDbVarchar(item));
                }

                // Retorna os valores formatados
                return "(" + string.Join(", ", lstParam) + ")";
            }
            else
            {
                // Converte o valor informado para string
                string sValor = valor.ToString(); ;

                // Converte o valor para tipo string valida
                sValor = sValor.Replace("'", "''");

                // Converte para substituir uma barra (\) por duas (\\)
                sValor = Regex.Replace(sValor, @"[\\](!=[\\])", @"\\");

                // Valida se aplica o controle de tamanho máximo da string
                if (tamanho > 0)
                {
                    // Valida se o valor é maior que o tamanho máximo informado
                    if (sValor.Length > tamanho)
                    {
                        // Converte para o tamanho máximo informado
                        sValor = sValor.Substring(0, tamanho);
                    }
                }

                // Formata o valor convertido (sTexto)
                return String.Format("'{0}'", sValor);
            }
        }

        /// <summary>
        /// Writes integers unquoted: scalars via ToString, and Int16/Int32/Int64 arrays and lists
        /// as "(1, 2)". An empty array or list, and null, give null.
        /// </summary>
        public static string ToDbInt(object valor)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
            {
                return "null";
            }

            // Caso o valor informado seja do tipo array
            if (valor.GetType().IsArray)
            {
                string[] valueSql = null;

                if (valor is Int16[])
                {
                    Int16[] tmp = valor as Int16[];

                    if (tmp.Length == 0)
                        return "null";

                    valueSql = tmp.Select(x => x.ToString()).ToArray();
                }
                else if (valor is Int32[])
                {
                    Int32[] tmp = valor as Int32[];

                    if (tmp.Length == 0)
                        return "null";

                    valueSql = tmp.Select(x => x.ToString()).ToArray();
                }
                else if (valor is Int64[])
                {
                    Int64[] tmp = valor as Int64[];

                    if (tmp.Length == 0)
                        return "null";

                    valueSql = tmp.Select(x => x.ToString()).ToArray();
                }
                else
                {
                    // Any other array type, string[] included, is rejected here.
                    throw new NotImplementedException("Não foi possível converter o valor " + valor.ToString() + " em um valor de banco de dados.");
                }

                if (valueSql != null)
                {
                    return "(" + string.Join(", ", valueSql) + ")";
                }
                else
                {
                    return "null";
                }
            }
            else if (valor is IList)
            {
                // Caso nenhum item tenha sido informado, retorna o valor null
                if (valor == null || ((IList)valor).Count == 0)
                {
                    return "Null";
                }

                // Retorna os valores formatados
                return "(" + string.Join(", ", ((IList)valor).Cast<object>()) + ")";
            }
            else
            {
                // Retorna o valor informado convertido para string
                return valor.ToString();
            }
        }

        public static string ToDbNumeric(object valor)
        {
            return ToDbNumeric(valor, null);
        }

        /// <summary>
        /// decimal and float use en-US, so the separator is always '.'. Without decimalPlaces at
        /// least two decimals are kept: 1.5 gives "1.50" and 1.23456 gives "1.23456"; with 3, 1.5
        /// gives "1.500". Other types such as double use the invariant culture, so 1.5 gives "1.5".
        /// </summary>
        public static string ToDbNumeric(object value, int? decimalPlaces)
        {
            if (value == null)
            {
                return "null";
            }

            if (value is decimal)
            {
                decimal dvalue = (decimal)value;

                if (!decimalPlaces.HasValue)
                    return dvalue.ToString("0.00##########################", new CultureInfo("en-US"));

                return dvalue.ToString("F" + decimalPlaces.Value.ToString(), new CultureInfo("en-US"));
            }
            else if (value is float)
            {
                float fvalue = (float)value;

                if (!decimalPlaces.HasValue)
                    return fvalue.ToString("0.00##########################", new CultureInfo("en-US"));

                return fvalue.ToString("F" + decimalPlaces.Value.ToString(), new CultureInfo("en-US"));
            }
            else
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Non-null values must be bool; anything else fails the unboxing cast.
        /// </summary>
        public static string ToDbBoolean(object valor)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
            {
                return "null";
            }
            else
            {
                // Valida se o valor informado e booleano false, caso verdadeiro retorna false
                if (!((bool)(valor)))
                {
                    return "false";
                }

                // Retorna o valor de booleano do SQL referente a true
                return "true";
            }
        }

        /// <summary>
        /// The time of day is dropped; only 'yyyy-MM-dd' is written.
        /// </summary>
        public static string ToDbDate(object valor)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
                return "null";

            // Retorna
            return String.Format("'{0}'", Convert.ToDateTime(valor).ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Written as 'yyyy-MM-ddTHH:mm:ss'; fractional seconds and offset are dropped.
        /// </summary>
        public static string ToDbDateTime(object valor)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
                return "null";

            // Retorna
            return String.Format("'{0}'", Convert.ToDateTime(valor).ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        /// <summary>
        /// A DateTime becomes a DateTimeOffset according to its Kind: UTC gets offset zero, and the
        /// others get the local offset. Seven fractional digits and the offset are kept.
        /// </summary>
        public static string ToDbDateTimeOffset(object valor)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
                return "null";

            // Retorna
            return String.Format("'{0}'", (valor is DateTimeOffset ? (DateTimeOffset)valor : new DateTimeOffset(Convert.ToDateTime(valor))).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"));
        }

        /// <summary>
        /// Chooses by runtime type: integers and DateTime get their typed format, and everything
        /// else, decimal and bool included, becomes a quoted text literal.
        /// </summary>
        public static string ToDbValue(object valor)
        {
            // Caso o valor informado seja null, retorna o valor null
            if (valor == null)
                return "null";

            // Caso seja do tipo int ou long, converte linhas de inteiro para string formatada de banco de dados
            if (valor.GetType() == typeof(int) || valor.GetType() == typeof(long) || valor.GetType() == typeof(Int16) ||
                valor.GetType() == typeof(int?) || valor.GetType() == typeof(long?) || valor.GetType() == typeof(Int16?))
            {
                // Retorna o valor formatado para o string
                return Cast.ToDbInt(valor);
            }
            // Caso seja do tipo data, converte linhas de data para string formatada de banco de dados
            else if (valor.GetType() == typeof(DateTime) || valor.GetType() == typeof(DateTime?))
            {
                // Retorna o valor formatado para o string
                return Cast.ToDbDateTime(valor);
            }
            else
            {
                return Cast.ToDbVarchar(valor);
            }
        }

        public static string ToDbValue(object valor, DbType tipo)
        {
            return ToDbValue(valor, tipo, 0);
        }

        /// <summary>
        /// tamanho is used only for String and Guid.
        /// </summary>
        public static string ToDbValue(object valor, DbType tipo, int tamanho)
        {
            string retorno = null;

            switch (tipo)
            {
                case DbType.Boolean:
                    retorno = Cast.ToDbBoolean(valor);
                    break;
                case DbType.Currency:
                case DbType.Decimal:
                    retorno = Cast.ToDbNumeric(valor);
                    break;
                case DbType.Single:
                    // The numeric text is cast so the database treats it as real rather than
                    // numeric.
                    retorno = "CAST(" + Cast.ToDbNumeric(valor) + " AS real)";
                    break;
                case DbType.Date:
                    retorno = Cast.ToDbDate(valor);
                    break;
                case DbType.DateTime:
                    retorno = Cast.ToDbDateTime(valor);
                    break;
                case DbType.DateTimeOffset:
                    retorno = Cast.ToDbDateTimeOffset(valor);
                    break;
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                    retorno = Cast.ToDbInt(valor);
                    break;
                case DbType.Guid:
                    // A Guid or a parseable string is accepted, and a malformed string throws
                    // FormatException. Null, other types and Guid.Empty give null.
                    Guid guid = valor is Guid ? (Guid)valor : valor is string ? Guid.Parse(valor as string) : Guid.Empty;
                    retorno = guid != Guid.Empty ? Cast.ToDbVarchar(guid.ToString(), tamanho) : "null";
                    break;
                case DbType.String:
                    retorno = Cast.ToDbVarchar(valor, tamanho);
                    break;
                case DbType.Time:
                    if (valor == null)
                    {
                        retorno = "null";
                    }
                    else
                    {
                        // Quoted using the value's own ToString.
                        retorno = string.Format("'{0}'", valor);
                    }
                    break;
                default:
                    if (valor == null)
                    {
                        retorno = "null";
                    }
                    else
                    {
                        // For unlisted DbTypes only IPAddress values are accepted, quoted as text.
                        // Null yields null, and anything else throws.
                        if (valor is IPAddress)
                        {
                            return string.Format("'{0}'", valor);
                        }
                        else
                        {
                            throw new Exception(string.Format("Tipo de Dados \"{0}\" não implementando.", tipo.ToString()));
                        }
                    }
                    break;
            }

            return retorno;
        }
    }


}
