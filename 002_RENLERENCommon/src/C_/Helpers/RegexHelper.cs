using System.Text.RegularExpressions;

namespace RENLEREN.Common.Helpers
{
    public static class RegexHelper
    {
        /// <summary>
        /// Substitui no máximo <paramref name="count"/> ocorrências do padrão (da esquerda para a direita); -1 substitui todas.
        /// </summary>
        public static string Replace(string input, string pattern, RegexOptions options, string replacement, int count)
        {
            return new Regex(pattern, options).Replace(input, replacement, count);
        }
    }
}
