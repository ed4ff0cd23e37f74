using System;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
    /// <summary>
    /// Provides encode/decode methods used to prepare/extract values that will be
    /// used inside a MIME message that will be stored in database.
    /// </summary>
    public class Decoding
    {
        /// <summary>
        /// Decodes a string encoded using Quoted Printable.
        /// </summary>
        public static string QuotedPrintableToString(string pQuotedPrintableString)
        {
            string retValue = pQuotedPrintableString;

            // An underscore stands for a space, as in the Q encoding of header words.
            retValue = retValue.Replace("_", " ");

            Regex pattern = new Regex("^[.]{2}", RegexOptions.Multiline);
            // Undoes dot-stuffing: a line starting with ".." becomes ".".
            retValue = pattern.Replace(retValue, ".");

            Regex pattern2 = new Regex("=\r$", RegexOptions.Multiline);
            // Soft breaks must go before line ends are stripped. Otherwise "=\r\nAB" would
            // collapse to "=AB" and decode as a character.
            retValue = pattern2.Replace(retValue, "");

            retValue = retValue.Replace("\n", "").Replace("\r", "");

            // REFERENCES:
            // A. http://www.die.net/doc/linux/man/man1/quotedprint.1.html
            // B. http://www.thecodeproject.com/dotnet/MailTools.asp
            //
            // Option -d of quotedprint translates data encoded in 
            // quoted-printable (which is described in RFC 2045) into ASCII. 

            MatchTarget evaluator = delegate(Match m)
            {
                string str = m.Groups[ 2 ].Value;
                // Each hex pair becomes one char of that code point; for example, "=41" gives "A".
                int i = Convert.ToInt32(str, 16);
                return Convert.ToString (Convert.ToChar (i));
            };


            Regex regex = new Regex("(\\=([0-9A-F][0-9A-F]))", RegexOptions.IgnoreCase);
            retValue = regex.Replace(retValue, new MatchEvaluator(evaluator));
     
            return retValue;
        }

        /// <summary>
        /// Wrapper to SDK method for Decoding MIME-Base64 string
        /// </summary>
        /// <param name="pBase64Content">String in MIME format of content encoded using Base64</param>
        /// <returns>Decoded string</returns>
        public static string Base64ToString(string pBase64Content)
        {
            // A Guid keeps the temporary file name unique per call.
            string tempFile = "_tmp_" + System.Guid.NewGuid().ToString() + ".mime";
            return FileHelper.ReadTextFileFromBase64(pBase64Content, tempFile).Conteudo;
        }


        public static string AnyToString(string pText, string pEncoding)
        {
            if (string.IsNullOrEmpty(pEncoding))
                return pText;

            // Only the first letter counts, case-insensitively. "quoted-printable" or "Q" selects
            // quoted-printable, "base64" or "B" selects Base64, and anything else is returned
            // unchanged.
            switch (pEncoding.Substring(0, 1).ToLower())
            {
                case "q":
                    return QuotedPrintableToString(pText);
                case "b":
                    return Base64ToString(pText);
                default:
                    return pText;
            } 
        }

        public delegate string MatchTarget(Match m);
    }
}
