using System.Text.RegularExpressions;

namespace RENLEREN.Common.Helpers
{
    public static class RegexHelper
    {
        /// <summary>
        /// Substitui, em no máximo <paramref name="count"/> ocorrências do padrão (da esquerda para a direita; -1 em todas),
        /// o primeiro grupo capturado pelo texto de substituição; sem grupos, substitui a ocorrência inteira.
        /// Ex.: padrão <c>(\s*=\s*)NULL\b</c> e substituição " IS " transformam "a = NULL" em "a IS NULL".
        /// </summary>
        public static string Replace(string input, string pattern, RegexOptions options, string replacement, int count)
        {
            return new Regex(pattern, options).Replace(input, match =>
            {
                Group target = match.Groups.Count > 1 ? match.Groups[1] : match.Groups[0];
                // Offsets are relative to the match. Ex.: in "a = NULL" the match " = NULL" starts
                // at 1 and group 1 " = " at 1 with length 3, giving "" + " IS " + "NULL".
                return match.Value.Substring(0, target.Index - match.Index) + replacement + match.Value.Substring(target.Index - match.Index + target.Length);
            }, count);
        }
    }
}
