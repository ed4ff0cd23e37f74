using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace RENLEREN.Common
{
    /// <summary>
    /// Rotinas de tratamento de textos.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Codifica o texto para ser gravado em HTML/XML (&amp;, &lt;, &gt;, aspas).
        /// </summary>
        /// <param name="text">Texto a normalizar.</param>
        /// <param name="keepLineBreaks">Mantém as quebras de linha como a referência de caractere &amp;#10;.</param>
        public static string NormalizeHtml(string text, bool keepLineBreaks)
        {
            if (text == null)
                return null;

            // CR LF is folded to LF before encoding, so a Windows line break produces one
            // replacement below instead of two.
            string result = WebUtility.HtmlEncode(text.Replace("\r\n", "\n"));
            // Without keepLineBreaks each break becomes a single space, so words on adjacent lines
            // stay apart.
            return result.Replace("\n", keepLineBreaks ? "&#10;" : " ");
        }

        /// <summary>
        /// Inverte a ordem dos caracteres do texto.
        /// </summary>
        public static string ReverseString(string text)
        {
            if (text == null)
                return null;

            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// Remove acentos e demais sinais diacríticos (á -> a, ç -> c).
        /// </summary>
        public static string RemoveDiacritics(string text)
        {
            if (text == null)
                return null;

            var result = new StringBuilder(text.Length);
            // FormD splits a letter such as "á" into "a" plus a combining mark. Those marks are
            // the NonSpacingMark characters dropped below.
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    result.Append(c);
            }
            // Recomposes what is left so the result is in FormC.
            return result.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Retorna os caracteres estranhos do texto: o caractere de substituição (U+FFFD) deixado por uma
        /// decodificação errada e os caracteres de controle que não são quebra de linha nem tabulação.
        /// </summary>
        public static string SeekAlienCharacters(string text)
        {
            if (text == null)
                return string.Empty;

            // CR, LF and tab are not reported. For null input the result is empty, not null.
            return new string(text.Where(c => c == '\uFFFD' || (char.IsControl(c) && c != '\r' && c != '\n' && c != '\t')).ToArray());
        }
    }
}
