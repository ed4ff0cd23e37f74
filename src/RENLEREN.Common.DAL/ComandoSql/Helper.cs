/*
 * Turns CLR values into SQL literal text and maps the operator and special-value enums to their
 * SQL keywords. Every formatting path ends in Format(string, object), which chooses quoting,
 * escaping and date layout from a type name such as "int", "date", "timestamp", "boolean" or
 * "anyelement". The overloads that take a column or a relational operator build "column operator
 * literal" on top of it. Where<TColumn>.Format calls these methods, and Update and the Where
 * ToString methods call the keyword mappers.
 */
using System;
using System.Collections.Generic;
using RENLEREN.Common.Attributes;
using static RENLEREN.Common.Types.DataBase;
using SchemaDataType = RENLEREN.Common.Types.DataBase.DataTypes;

namespace RENLEREN.Common.DAL.ComandoSql
{
    public class Helper
    {
        /// <summary>
        /// Formats with the type name "varchar". That name has no digit, so it skips the length
        /// branch and lands in the final else: the value is quoted with doubled quotes and
        /// backslashes, and null becomes Null.
        /// </summary>
        public static string FormatString(object pValor)
        {
            return Format("varchar", pValor);
        }

        /// <summary>
        /// Only the column's SqlDataType is used. The column name is not part of the result.
        /// </summary>
        public static string Format(DbColumn pCampo, object pValor)
        {
            return Format(pCampo.SqlDataType, pValor);
        }

        public static string Format(DbColumn pCampo, OperadorRelacional pOperadorRelacional, object pValor)
        {
            // Qualifies with ColumnName alone. Any table alias has to be part of the caller's
            // DbColumn name already.
            return Format(pCampo.ColumnName, pCampo.SqlDataType, pOperadorRelacional, pValor);
        }

        /// <summary>
        /// Builds "column operator literal". For example ("idade", "int", Igual, 5) gives "idade =
        /// 5". With In and an int[] value of {1,2} it gives "id  IN  (1,2)", because the IN keyword
        /// already carries spaces.
        /// </summary>
        public static string Format(string pCampo, string pTipoCampo, OperadorRelacional pOperadorRelacional, object pValor)
        {
            var operadorRelacional = RetornaOperadorRelacional(pOperadorRelacional);
            return string.Format("{0} {1} {2}", pCampo, operadorRelacional, Format(pTipoCampo, pValor));
        }

        public static string Format(string pCampo,
                                    string pTipoCampo,
                                    OperadorRelacional pOperadorRelacional,
                                    object pValor1,
                                    object pValor2)
        {
            var operadorRelacional = RetornaOperadorRelacional(pOperadorRelacional);
            var result = "";
            // Entre is the only operator that takes two values. For ("d", "int", Entre, 1, 9) the
            // result is "d  BETWEEN  1 AND 9". Any other operator throws.
            if (pOperadorRelacional == OperadorRelacional.Entre)
            {
                result = string.Format("{0} {1} {2} AND {3}", pCampo, operadorRelacional, Format(pTipoCampo, pValor1),
                                       Format(pTipoCampo, pValor2));
            }
            else
            {
                throw new NotImplementedException(
                    "Formatação com dois valores não implementada para operador " + pOperadorRelacional);
            }
            return result;
        }

        /// <summary>
        /// Central formatter. It first decides whether the literal is quoted, then lets the branch
        /// for the type name rewrite valAux or the cast suffix. For example, ("varchar", "O'Hara")
        /// becomes 'O''Hara'.
        /// </summary>
        public static string Format(string pTipoCampo, object pValor)
        {
            bool isAspas = false;
            bool isDollarQuotes = false;
            string cast = string.Empty;
            string valAux = Convert.ToString(pValor);
            // Only used for elements of arrays with a non-integer type name, so that numbers such
            // as 1.5 print with a dot.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            if (pValor == null)
            {
                // A null value gives the bare word Null. Where.TrataNULL later turns "= Null" into
                // "IS Null".
                valAux = "Null";
                isAspas = false;
            }
            else
            {
                // Everything except integer types, numeric, array, boolean and "...[]" types
                // starts out quoted. Branches below may still change this: strings under an
                // integer type are quoted, arrays are not. "real" is not in this exclusion list,
                // so its digits keep the quotes.
                if (!pTipoCampo.ToLower().StartsWith("int") && !pTipoCampo.ToLower().StartsWith("bigint") && !pTipoCampo.ToLower().StartsWith("smallint") &&
                   !pTipoCampo.ToLower().Equals("numeric") && !pTipoCampo.ToLower().Equals("array") && !pTipoCampo.ToLower().Equals("boolean") && !pTipoCampo.EndsWith("[]"))
                {
                    isAspas = true;
                }

                if (pTipoCampo.ToLower().Equals("date"))
                {
                    // DateTime.MinValue counts as "no date" and is written as unquoted Null. Other
                    // values become quoted yyyy-MM-dd, e.g. '2020-01-31'.
                    if (pValor == null | Convert.ToDateTime(pValor) == System.DateTime.MinValue)
                    {
                        valAux = "Null";
                        isAspas = false;
                    }
                    else
                    {
                        valAux = Convert.ToDateTime(pValor).ToString("yyyy-MM-dd");
                    }
                }
                else if (pTipoCampo.ToLower().StartsWith("timestamp"))
                {
                    // Any type starting with "timestamp" goes here. String values are parsed by
                    // Convert.ToDateTime, so an unparsable string throws.
                    if (pValor == null || (pValor is DateTime && (DateTime)pValor == DateTime.MinValue || pValor is string && Convert.ToDateTime(pValor) == DateTime.MinValue))
                    {
                        valAux = "Null";
                        isAspas = false;
                    }
                    else
                    {
                        valAux = Convert.ToDateTime(pValor).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                else if (pTipoCampo.ToLower().StartsWith("int") || pTipoCampo.ToLower().StartsWith("smallint") ||
                        pTipoCampo.ToLower().StartsWith("bigint") || pTipoCampo.ToLower() == "numeric" || pTipoCampo.ToLower() == "real")
                {
                    // An array of short, int or long becomes a parenthesised list with no quotes,
                    // e.g. int[]{1,2,3} gives (1,2,3), ready to follow IN.
                    if (pValor.GetType().IsArray)
                    {
                        var novaLista = new List<string>();

                        if (pValor.GetType().GetElementType() == typeof(Int16))
                            new List<Int16>((short[])pValor).ForEach(x => { novaLista.Add(x.ToString()); });
                        else if (pValor.GetType().GetElementType() == typeof(Int32))
                            new List<Int32>((int[])pValor).ForEach(x => { novaLista.Add(x.ToString()); });
                        else if (pValor.GetType().GetElementType() == typeof(Int64))
                            new List<Int64>((long[])pValor).ForEach(x => { novaLista.Add(x.ToString()); });

                        valAux = string.Format("({0})", string.Join(",", novaLista.ToArray()));
                    }
                    else if (Convert.ToString(pValor) == string.Empty)
                    {
                        // An empty string under a numeric type becomes 0 rather than an empty
                        // literal.
                        valAux = "0";
                    }
                    else
                    {
                        // Commas become dots, so "1,5" gives 1.5. A string value stays quoted and
                        // is escaped the same way as text.
                        valAux = pValor.ToString().Replace(',', '.');
                        if (pValor is string)
                        {
                            isAspas = true;
                            valAux = valAux.Replace("'", "''").Replace("\\", "\\\\");
                        }
                    }
                }
                else if (pTipoCampo.ToLower().Equals("boolean"))
                {
                    isAspas = false;
                    // Convert.ToBoolean accepts a bool, a number (non-zero is true) or the strings
                    // "True"/"False". Any other value throws.
                    if (Convert.ToBoolean(pValor))
                    {
                        valAux = "true";
                    }
                    else
                    {
                        valAux = "false";
                    }
                }
                else if (pTipoCampo.ToLower().Equals("bytea"))
                {
                    throw new NotImplementedException("Tipo \"bytea\" não está implementado em \"ComandoSql.Helper\"");
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(pTipoCampo, @"varchar\s*(\d)", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    // All digits in the type name are joined into the length, so "varchar 20"
                    // gives 20. A longer value is cut to 20 characters before escaping.
                    var tamanhoTypeVarchar = Convert.ToInt32(System.Text.RegularExpressions.Regex.Replace(pTipoCampo, @"[^0-9]", ""));
                    valAux = (valAux.Length > tamanhoTypeVarchar ? valAux.Substring(0, tamanhoTypeVarchar) : valAux).Replace("'", "''").Replace("\\", "\\\\");
                }
                else if (pTipoCampo.ToLower() == "anyelement")
                {
                    valAux = valAux.Replace("'", "''").Replace("\\", "\\\\");
                    // The value is quoted and followed by ::TEXT, e.g. 'abc'::TEXT.
                    cast = "::TEXT";
                }
                else if (pValor.GetType().IsArray)
                {
                    // ARRAY['user','host','resource','limit','user-role','audit','config']

                    isAspas = false;
                    cast = "";
                    var novaLista = new List<string>();

                    foreach (var el in (Array)pValor)
                    {
                        if (el.GetType().IsNumericType())
                        {
                            // Number elements print under en-US, so 2.5 gives 2.5 whatever the
                            // current culture is.
                            novaLista.Add(string.Format(ci, "{0}", el));
                        }
                        else if (el is DateTime)
                        {
                            // Date elements follow the type name: for "timestamp..." types they
                            // get date and time, otherwise only the date. Both are quoted.
                            if (pTipoCampo.ToLower().StartsWith("timestamp"))
                            {
                                novaLista.Add(string.Format("'{0:yyyy-MM-dd HH:mm:ss}'", el));
                            }
                            else
                            {
                                novaLista.Add(string.Format("'{0:yyyy-MM-dd}'", el));
                            }
                        }
                        else
                        {
                            novaLista.Add(string.Format("'{0}'", el.ToString().Replace("'", "''").Replace("\\", "\\\\")));
                        }
                    }

                    // An empty array becomes the literal '{}'. A non-empty one becomes "
                    // ARRAY['a','b']" with a leading space.
                    valAux = novaLista.Count > 0 ? " ARRAY[" + string.Join(",", novaLista) + "]" : "'{}'";
                }
                else
                {
                    // Default text handling: single quotes are doubled and backslashes doubled,
                    // and the quotes were added by the rule at the top.
                    valAux = valAux.Replace("'", "''").Replace("\\", "\\\\");
                }
            }

            // Only isAspas is ever set to true in the code shown, so the $$ form is not reached
            // from these branches.
            if (isDollarQuotes)
                return string.Format("$${0}$${1}", valAux, cast);
            if (isAspas)
                return string.Format("'{0}'{1}", valAux, cast);
            return string.Format("{0}{1}", valAux, cast);
        }

        /// <summary>
        /// Only AND and OR map to text. Any other value, such as Nunhum, gives an empty string,
        /// which leaves callers with a clause that starts with a space.
        /// </summary>
        public static string RetornaOperadorLogico(OperadorLogico pOperador)
        {
            var operador = string.Empty;
            switch (pOperador)
            {
                case OperadorLogico.AND:
                    operador = "AND";
                    break;
                case OperadorLogico.OR:
                    operador = "OR";
                    break;
            }

            return operador;
        }

        /// <summary>
        /// IN, NOT IN and BETWEEN come back with surrounding spaces because Where.ToString joins
        /// the column, operator and value without separators. A value with no case gives "".
        /// </summary>
        public static string RetornaOperadorRelacional(OperadorRelacional pOperador)
        {
            var operador = string.Empty;
            switch (pOperador)
            {
                case OperadorRelacional.Maior:
                    operador = ">";
                    break;
                case OperadorRelacional.Menor:
                    operador = "<";
                    break;
                case OperadorRelacional.MaiorOuIgual:
                    operador = ">=";
                    break;
                case OperadorRelacional.MenorOuIgual:
                    operador = "<=";
                    break;
                case OperadorRelacional.Igual:
                    operador = "=";
                    break;
                case OperadorRelacional.Diferente:
                    operador = "<>";
                    break;
                case OperadorRelacional.In:
                    operador = " IN ";
                    break;
                case OperadorRelacional.NotIn:
                    operador = " NOT IN ";
                    break;
                case OperadorRelacional.Entre:
                    operador = " BETWEEN ";
                    break;
            }

            return operador;
        }

        /// <summary>
        /// CurrentDate, CurrentTimestamp and ClockTimestamp map to the SQL functions. Any other
        /// value gives the literal NULL.
        /// </summary>
        public static string RetornaValorEspecial(FunctionValues pValorEspecial)
        {
            var valor = "NULL";
            switch (pValorEspecial)
            {
                case FunctionValues.CurrentDate:
                    valor = "CURRENT_DATE";
                    break;
                case FunctionValues.CurrentTimestamp:
                    valor = "CURRENT_TIMESTAMP";
                    break;
                case FunctionValues.ClockTimestamp:
                    valor = "CLOCK_TIMESTAMP()";
                    break;
            }

            return valor;
        }
    }
}
