/*
 * Groups general-purpose extension methods for strings, numbers, dates, types, exceptions and XML.
 * Date checks build one anchored pattern from three shared static fragments. IsIsoDateFormat
 * rewrites an ISO date into day/month/year form and passes it to the Brazilian-format check, so
 * both methods apply the same day rules. Substring helpers build patterns around the escaped
 * delimiter and return an empty string when nothing matches. The ToXmlValue overloads all end in a
 * single formatter that uses invariant culture.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System;

namespace System
{
    public static class ExtensionMethods
    {

        /// <summary>
        /// Matches exactly dd/MM/yyyy, using the day fragment's lookaheads to check the day against
        /// the month that follows it.
        /// </summary>
        public static bool IsValidDateFormatBR(this string str)
        {
            var rgExprPattern = $"^{rgExprDay}/{rgExprMonth}/{rgExprYear}$";
            return Regex.IsMatch(str, rgExprPattern);
        }

        private static string rgExprYear = @"(?<ano>[0-9]{4})";
        private static string rgExprMonth = @"(?<mes>1[012]|0[1-9])";
        /// <summary>
        /// Day 31 is allowed only before months 01, 03, 05, 07, 08, 10 and 12, and day 30 only
        /// before months other than 02. Day 29 of month 02 needs a year starting with 19, 20 or 21
        /// whose last two digits are divisible by four. For example, "29/02/2024" matches and
        /// "29/02/2023" does not.
        /// </summary>
        private static string rgExprDay = @"(?<dia>(0[1-9]|[12][0-9]|3[01])(?=/(01|03|05|07|08|10|12))|(0[1-9]|[12][0-9]|30)(?=/(04|06|09|11))|(0[1-9]|1[0-9]|2[0-8])(?=/02)|(0[1-9]|1[0-9]|2[0-9])(?=/02/(19|2[01])([02468][048]|[13579][26])))";

        public static bool IsIsoDateFormat(this string str)
        {
            // Only the start is anchored, so trailing text such as a time part is accepted; for
            // "2024-02-30T10:00" this matches, but the rebuilt "30/02/2024" then fails the day
            // check.
            var match = Regex.Match(str, $"^{rgExprYear}-{rgExprMonth}-(?<dia>[0-9]{{2}})");
            return match.Success && $"{match.Groups["dia"]}/{match.Groups["mes"]}/{match.Groups["ano"]}".IsValidDateFormatBR();
        }

        public static bool IsNumber(this string str)
        {
            // Accepts an optional minus, digits, and an optional fractional part after a dot or
            // comma, so "-12,5" and "7" match while "1." and ".5" do not.
            return Regex.IsMatch(str, @"^-?\d+?([.,]?\d+)?$");
        }

        public static string GetRegexValidator(this decimal dec)
        {
            // Returns a fixed pattern that does not depend on the decimal's value.
            return "^-?[[:digit:]]+?[.,]?[[:digit:]]+$";
        }

        /// <summary>
        /// Returns null instead of throwing when the cast fails, and returns null for a null input.
        /// </summary>
        public static T TryParse<T>(this object obj) where T : class
        {
            try
            {
                return (T)obj;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Text longer than totalWidth is cut to its first totalWidth characters, so
        /// "12345".LPad(3,'0') gives "123", while "7".LPad(3,'0') gives "007".
        /// </summary>
        public static string LPad(this string text, int totalWidth, char paddingChar)
        {
            if (text.Length > totalWidth)
                return text.Substring(0, totalWidth);

            return text.PadLeft(totalWidth, paddingChar);
        }

        public static string RPad(this string text, int totalWidth, char paddingChar)
        {
            if (text.Length > totalWidth)
                return text.Substring(0, totalWidth);

            return text.PadRight(totalWidth, paddingChar);
        }

        public static string Left(this string text, int totalWidth)
        {
            if (text.Length > totalWidth)
                return text.Substring(0, totalWidth);

            return text;
        }

        /// <summary>
        /// Keeps the last totalWidth characters, so "12345".Right(2) gives "45"; shorter text is
        /// returned unchanged.
        /// </summary>
        public static string Right(this string text, int totalWidth)
        {
            if (text.Length > totalWidth)
                return text.Substring(text.Length - totalWidth, totalWidth);

            return text;
        }


        /// <summary>
        /// Reverses UTF-16 code units one by one.
        /// </summary>
        public static string Reverse(this string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        public static bool IsXmlValid(this string text)
        {
            try
            {
                // Null or empty text counts as invalid, and any parse exception becomes false.
                if (string.IsNullOrEmpty(text))
                    return false;

                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike IsXmlValid, malformed text makes LoadXml throw.
        /// </summary>
        public static XmlDocument ToXmlDocument(this string text)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        public static string NormalizeFileName(this string text)
        {
            // Replaces each of / : * ? " < > | with a hyphen.
            return Regex.Replace(text, @"[\/:*?""<>|]", "-");
        }


        /// <summary>
        /// Reading ServerVersion throws ObjectDisposedException on a disposed connection, which
        /// gives true; a readable value or any other exception gives false.
        /// </summary>
        [DebuggerNonUserCode()]
        public static bool IsDisposedByException(this DbConnection conn)
        {
            try
            {
                if (conn.ServerVersion != string.Empty)
                    return false;

                return false;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsDisposable(this object o)
        {
            try
            {
                Type type = o.GetType();
                // GetInterfaceMap throws ArgumentException when the type does not implement
                // IDisposable, which is caught below and gives false.
                type.GetInterfaceMap(typeof(IDisposable));


                MethodInfo methodInfo = type.GetMethod("Dispose");
                // Checks that the public method named Dispose is one of the methods mapped to
                // IDisposable on its declaring type.
                InterfaceMapping mapping = methodInfo.DeclaringType.GetInterfaceMap(typeof(IDisposable));
                return mapping.TargetMethods.Where(x => x == methodInfo).Any();
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static string ReplaceAtributos(System.Text.RegularExpressions.Match m)
        {
            if (m.Groups.Count > 0 && m.Groups[1].Value != null)
            {
                // Ampersand is escaped first so the entities added after it are not escaped a
                // second time.
                return m.Groups[1].Value
                  .Replace("&", "&amp;")
                  .Replace("<", "&lt;")
                  .Replace(">", "&gt;")
                  .Replace("\"", "&quot;")
                  .Replace("'", "&#39;");
            }
            else
            {
                return null;
            }
        }

        #region String

        /// <summary>
        /// A null params array gives false; otherwise membership uses the element type's default
        /// equality.
        /// </summary>
        public static bool In<T>(this T src, params T[] item) where T : struct
        {
            if (item == null) { return false; }

            return item.Contains(src);
        }

        public static bool In(this Type src, params Type[] item)
        {
            if (item == null) { return false; }

            return item.Contains(src);
        }

        public static bool In(this string src, params string[] item)
        {
            if (item == null) { return false; }

            return item.Contains(src);
        }

        public static bool In(this short src, params short[] item)
        {
            return In<short>(src, item);
        }

        /// <summary>
        /// With ignoreCase the comparison is invariant-culture case-insensitive; otherwise it is
        /// ordinal and case-sensitive.
        /// </summary>
        public static bool In(this string src, bool ignoreCase, params string[] item)
        {

            foreach (var s in item)
            {
                if (item != null)
                {
                    if (ignoreCase)
                    {
                        if (src.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (src.Equals(s))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True if any item occurs in src; ignoreCase lowercases both sides with the current
        /// culture before searching.
        /// </summary>
        public static bool Contains(this string src, bool ignoreCase, params string[] item)
        {
            foreach (var s in item)
            {
                if (item != null)
                {
                    if (ignoreCase)
                    {
                        if (src.ToLower().Contains(s.ToLower()))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (src.Contains(s))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// StartsWith and EndsWith with ignoreCase use invariant-culture comparison; without it
        /// they use the default culture-sensitive overload.
        /// </summary>
        public static bool StartsWith(this string src, bool ignoreCase, params string[] item)
        {
            foreach (var s in item)
            {
                if (item != null)
                {
                    if (ignoreCase)
                    {
                        if (src.StartsWith(s, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (src.StartsWith(s))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool EndsWith(this string src, bool ignoreCase, params string[] item)
        {
            foreach (var s in item)
            {
                if (item != null)
                {
                    if (ignoreCase)
                    {
                        if (src.EndsWith(s, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (src.EndsWith(s))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion String

        #region Between

        public static bool Between(this short src, int initialValue, int finalValue)
        {
            return src >= initialValue && src <= finalValue;
        }

        public static bool Between(this int src, int initialValue, int finalValue)
        {
            return src >= initialValue && src <= finalValue;
        }

        public static bool Between(this double src, double initialValue, double finalValue)
        {
            return src >= initialValue && src <= finalValue;
        }

        public static bool Between(this long src, long initialValue, long finalValue)
        {
            return src >= initialValue && src <= finalValue;
        }

        public static bool Between(this decimal src, decimal initialValue, decimal finalValue)
        {
            return src >= initialValue && src <= finalValue;
        }

        public static bool Between(this string src, string initialValue, string finalValue)
        {
            // Null bounds and null source are treated as empty strings, and the range is inclusive
            // under culture-sensitive CompareTo.
            string cSrcVal = src ?? string.Empty;
            string cIniVal = initialValue ?? string.Empty;
            string cEndVal = finalValue ?? string.Empty;

            return cSrcVal.CompareTo(cIniVal) >= 0 && cSrcVal.CompareTo(cEndVal) <= 0;
        }


        public static bool Between(this DateTime src, DateTime initialValue, DateTime finalValue)
        {
            return src >= initialValue && src <= finalValue;
        }

        #endregion Between

        #region SubString Extension Methods
        public static string SubstringAfterLast(this string text, string delimiter)
        {
            if (text != null)
                return Regex.Match(text, "[" + Regex.Escape(delimiter) + "]([^" + Regex.Escape(delimiter) + "]+)$").Groups[1].Value;
            else
                return null;
        }

        public static string SubstringBeforeLast(this string text, string delimiter)
        {
            if (text != null)
                return Regex.Match(text, "^(.*?)[" + Regex.Escape(delimiter) + "][^" + Regex.Escape(delimiter) + "]*$").Groups[1].Value;
            else
                return null;
        }

        public static string SubstringBeforeFirst(this string text, string delimiter)
        {
            if (text != null)
            {
                // Text without the delimiter is returned whole; a leading delimiter makes the
                // match fail and yields an empty string.
                if (!text.Contains(delimiter))
                    return text;
                return Regex.Match(text, "^([^" + Regex.Escape(delimiter) + "]+)" + "[" + Regex.Escape(delimiter) + "]").Groups[1].Value;
            }
            else
                return null;
        }

        public static string SubstringAfterFirst(this string text, string delimiter)
        {
            if (text != null)
                return Regex.Match(text, "^[^" + Regex.Escape(delimiter) + "]+" + "[" + Regex.Escape(delimiter) + "](.*)").Groups[1].Value;
            else
                return null;
        }


        /// <summary>
        /// Slices fixed-width fields in order: "ABCDE" with "," and widths 2, 3 gives "AB,CDE";
        /// widths past the string's end make Substring throw.
        /// </summary>
        public static string ToCsv(this string s, string separator, params int[] columnSize)
        {
            string result = "";
            int vInicio = 0;
            foreach (int tamanho in columnSize)
            {
                result += s.Substring(vInicio, tamanho) + separator;
                vInicio += tamanho;
            }

            // TrimEnd drops every trailing character found in separator, including such characters
            // at the end of the last field's data.
            return result.TrimEnd(separator.ToArray());
        }

        public static bool IsToday(this DateTime dt)
        {
            // Compares only the date part against the local clock.
            return dt.Date.CompareTo(DateTime.Now.Date) == 0;
        }

        public static bool IsYesterday(this DateTime dt)
        {
            // Uses whole days between date parts, so any time on the previous local day counts.
            var subtract = DateTime.Now.Date - dt.Date;
            return subtract.Days == 1;
        }

        public static bool IsTomorrow(this DateTime dt)
        {
            var subtract = dt.Date - DateTime.Now.Date;
            return subtract.Days == 1;
        }
        #endregion

        #region Nodes Extension Methods

        /// <summary>
        /// Procura no XmlNodeList um nó pelo nome, sem diferenciar maiúsculas de minúsculas
        /// </summary>
        /// <returns>Retorna como NULL caso não encontre</returns>
        public static XmlNode Find(this XmlNodeList nl, string nodeName)
        {
            // Returns the first node in list order whose name matches.
            foreach (XmlNode node in nl)
            {
                if (string.Equals(nodeName, node.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return node;
                }
            }
            return null;
        }
        #endregion

        #region Conversao de tipos
        public static int GetDecimalPlaces(this decimal dec)
        {
            // The fourth element of GetBits holds the scale in its third byte, so 1.230m gives 3.
            return BitConverter.GetBytes(decimal.GetBits(dec)[3])[2];
        }

        public static string ToXmlValue(this decimal dec)
        {
            // At least two places are kept: 1.5m becomes "1.50" and 1.2345m stays "1.2345".
            int places = Math.Max(dec.GetDecimalPlaces(), 2);
            return dec.ToXmlValue(places, false);
        }

        public static string ToXmlValue(this decimal dec, int casasDecimais)
        {
            return dec.ToXmlValue(casasDecimais, false);
        }

        public static string ToXmlValue(this decimal dec, bool nullSeZero)
        {
            return dec.ToXmlValue(2, nullSeZero);
        }

        public static string ToXmlValue(this decimal dec, int casasDecimais, bool nullSeZero)
        {
            // Zero places uses "0"; values with more digits are rounded to casasDecimais, and
            // invariant culture always writes a dot separator.
            var format = (casasDecimais == 0) ? "0" : "0." + new string('0', casasDecimais);
            if (nullSeZero && dec == decimal.Zero)
            {
                return null;
            }
            return dec.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        public static string ToTitleCase(this string s)
        {
            // Lowercases first because TextInfo.ToTitleCase leaves all-uppercase words unchanged;
            // casing follows the current culture.
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

        public static string Repeat(this string str, int count)
        {
            // A count of zero or less gives an empty string.
            string aux = "";
            for (int x = 0; x < count; x++)
            {
                aux += str;
            }
            return aux;
        }

        public static int Count(this string str, string text)
        {
            int count = 0, i = 0;
            // Counts non-overlapping occurrences by skipping past each match: "aaaa".Count("aa")
            // gives 2.
            while ((i = str.IndexOf(text, i)) >= 0)
            {
                count++;
                i += text.Length;
            }
            return count;
        }

        public static bool IsNumericType(this Type t)
        {
            // Covers signed and unsigned 16-, 32- and 64-bit integers plus float, double and
            // decimal, with their nullable forms; byte and sbyte are not in the list.
            return t == typeof(short)
                || t == typeof(int)
                || t == typeof(long)
                || t == typeof(double)
                || t == typeof(decimal)
                || t == typeof(float)
                || t == typeof(uint)
                || t == typeof(ushort)
                || t == typeof(ulong)
                || t == typeof(short?)
                || t == typeof(int?)
                || t == typeof(long?)
                || t == typeof(double?)
                || t == typeof(decimal?)
                || t == typeof(float?)
                || t == typeof(uint?)
                || t == typeof(ushort?)
                || t == typeof(ulong?);
        }

        public static object GetDefault(this Type type)
        {
            // Value types get a zero-initialized instance; reference types get null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        public static string GetMessage(this Exception ex, string separator = " ")
        {
            List<string> messages = new List<string>();
            // Flattening merges nested aggregates, and the walk then follows InnerException from
            // the flattened exception.
            Exception current = ex is AggregateException ? ((AggregateException)ex).Flatten() : ex;
            string lastMsg = null;
            while (current != null)
            {
                // A message equal to the previous one in the chain is skipped, so repeated
                // wrapping text appears once.
                if (lastMsg != current.Message)
                {
                    string currentMsg = current.Message.TrimEnd();
                    // Adds a period unless the message already ends with a colon, period or
                    // newline: "Falha" then "Timeout." gives "Falha. Timeout.".
                    if (!currentMsg.EndsWith(":") && !currentMsg.EndsWith(".") && !currentMsg.EndsWith("\n")) currentMsg += ".";
                    messages.Add(currentMsg);
                }
                lastMsg = current.Message;
                current = current.InnerException;
            }
            return string.Join(separator, messages);
        }

        /// <summary>
        /// Walks the inner-exception chain and returns the status of the first protocol-error
        /// WebException that carries an HTTP response, or -1 when none is found.
        /// </summary>
        public static int GetHttpStatusCode(this Exception ex)
        {
            Exception current = ex;
            while (current != null)
            {
                if (current is System.Net.WebException)
                {
                    System.Net.WebException we = (System.Net.WebException)current;
                    if (we.Status == System.Net.WebExceptionStatus.ProtocolError)
                    {
                        System.Net.HttpWebResponse response = we.Response as System.Net.HttpWebResponse;
                        if (response != null)
                        {
                            return (int)response.StatusCode;
                        }
                    }
                }
                current = current.InnerException;
            }
            return -1;
        }

        public static string GetFullName(this Enum myEnum)
        {
            // Produces "TypeName.Value"; flag combinations show as the enum's comma-separated
            // ToString.
            return string.Format("{0}.{1}", myEnum.GetType().Name, myEnum);
        }

        public static string Pretty(this TimeSpan elapsedTime)
        {
            // Values are not rounded: 1500 ms gives "1.5 sec" and 90000 ms gives "1.5 min".
            var span = elapsedTime.TotalMilliseconds;
            if (span < 1000)
                return $"{span} msec";
            if (span >= 1000 && span < 60000)
                return $"{span / 1000} sec";
            return $"{span / 60000} min";
        }

    }
}
