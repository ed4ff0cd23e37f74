/*
 * Unit tests with no database for three helpers. They cover StringHelper's HTML encoding, string
 * reversal, diacritic removal and control-character search; LayerOptionsChecker's reading of each
 * LayerOptions flag; and RegexHelper.Replace, which swaps the first capture group of a limited
 * number of matches.
 */
using System.Text.RegularExpressions;
using RENLEREN.Common.Helpers;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class StringHelperTests
    {
        [Fact]
        public void NormalizeHtml_EncodesMarkupAndLineBreaks()
        {
            // With true, the CRLF pair becomes a single &#10; entity; with false, as the next line
            // shows, a newline becomes a space.
            Assert.Equal("a &lt;b&gt; &amp; &quot;c&quot;&#10;d", StringHelper.NormalizeHtml("a <b> & \"c\"\r\nd", true));
            Assert.Equal("x y", StringHelper.NormalizeHtml("x\ny", false));
            Assert.Null(StringHelper.NormalizeHtml(null, true));
        }

        [Fact]
        public void ReverseString_ReversesTheCharacters()
        {
            Assert.Equal("=QXZ", StringHelper.ReverseString("ZXQ="));
            Assert.Null(StringHelper.ReverseString(null));
        }

        [Fact]
        public void RemoveDiacritics_KeepsTheBaseLetters()
        {
            // Accented letters lose only their marks, so ç, ã, ñ and ü become c, a, n and u.
            Assert.Equal("Acao Sao Paulo, ninos e Zurich", StringHelper.RemoveDiacritics("Ação São Paulo, niños e Zürich"));
        }

        [Fact]
        public void SeekAlienCharacters_FindsReplacementAndControlCharacters()
        {
            // Tab, CR and LF are not reported; the replacement character and U+0001 are returned
            // together in the order they occur.
            Assert.Equal("\uFFFD\u0001", StringHelper.SeekAlienCharacters("ok\tlinha\r\n\uFFFDx\u0001"));
            Assert.Equal("", StringHelper.SeekAlienCharacters("Olá, mundo\n"));
        }
    }

    public class LayerOptionsCheckerTests
    {
        /// <summary>
        /// Minimal IOptionLayer holder so the checker can be built from a bare options value.
        /// </summary>
        private class Layer : IOptionLayer
        {
            public LayerOptions Options { get; set; }
        }

        /// <summary>
        /// ForcedInsert sets none of the three checked properties, and combined flags are read
        /// independently of each other.
        /// </summary>
        [Theory]
        [InlineData(LayerOptions.None, false, false, false)]
        [InlineData(LayerOptions.ForcedInsert, false, false, false)]
        [InlineData(LayerOptions.UpdateAllFields, true, false, false)]
        [InlineData(LayerOptions.EnableExplicitIDs, false, true, false)]
        [InlineData(LayerOptions.InsertAllFields, false, false, true)]
        [InlineData(LayerOptions.UpdateAllFields | LayerOptions.InsertAllFields, true, false, true)]
        public void ReadsEachFlagOfTheLayer(LayerOptions options, bool updateAll, bool explicitIds, bool insertAll)
        {
            var checker = new LayerOptionsChecker(new Layer { Options = options });

            Assert.Equal(updateAll, checker.UpdateAllFields);
            Assert.Equal(explicitIds, checker.EnableExplicitIDs);
            Assert.Equal(insertAll, checker.InsertAllFields);
        }
    }

    public class RegexHelperTests
    {
        [Fact]
        public void Replace_ReplacesTheFirstGroupOfAtMostCountMatches()
        {
            // Only the first capture group, the " = " with its spaces, is replaced, so the NULL
            // keeps its own case. A count of 1 replaces only the first match, and -1 replaces
            // every match.
            Assert.Equal("a IS NULL AND b = NULL", RegexHelper.Replace("a = NULL AND b = NULL", @"(\s*=\s*)NULL\b", RegexOptions.IgnoreCase, " IS ", 1));
            Assert.Equal("a IS null AND b IS NULL", RegexHelper.Replace("a = null AND b = NULL", @"(\s*=\s*)NULL\b", RegexOptions.IgnoreCase, " IS ", -1));
            // With no capture group, the whole match is replaced, and a count of 2 covers both
            // spaces.
            Assert.Equal("x-y-z", RegexHelper.Replace("x y z", @"\s", RegexOptions.None, "-", 2));
        }
    }
}
