using System.Text;
using RENLEREN.Common.Enums;

namespace RENLEREN.Common
{
    /// <summary>
    /// Rotinas de tratamento de textos SQL.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Remove os comentários do SQL (-- até o fim da linha e /* ... */; no MySQL também #),
        /// preservando o que está entre aspas simples ou duplas.
        /// </summary>
        public static string RemoveComments(SGBD sgbd, string sql)
        {
            if (sql == null)
                return null;

            var result = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';

                // Quoted text is copied up to the matching quote, so comment markers inside
                // strings survive. An unclosed quote copies the rest of the text, and a doubled
                // quote closes and reopens, keeping both characters.
                if (c == '\'' || c == '"')
                {
                    int end = sql.IndexOf(c, i + 1);
                    end = end < 0 ? sql.Length : end + 1;
                    result.Append(sql, i, end - i);
                    i = end;
                }
                else if ((c == '-' && next == '-') || (c == '#' && sgbd == SGBD.MySQL))
                {
                    // Stops at the newline without consuming it, so the line break is kept.
                    int end = sql.IndexOf('\n', i);
                    i = end < 0 ? sql.Length : end;
                }
                else if (c == '/' && next == '*')
                {
                    // An unterminated block drops everything to the end of the text.
                    int end = sql.IndexOf("*/", i + 2);
                    i = end < 0 ? sql.Length : end + 2;
                    result.Append(' ');
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }
            return result.ToString();
        }
    }
}
