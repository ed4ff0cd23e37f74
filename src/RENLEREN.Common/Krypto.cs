/*
 * Static helpers that turn strings into Base64 text and back, optionally with the Base64
 * characters reversed, and into lowercase hexadecimal digests from MD5, SHA-1, SHA-256, SHA-384,
 * SHA-512 and RIPEMD-160. The string overloads choose the text encoding. The Base64 pair and MD5
 * use Encoding.Default, while every SHA and RIPEMD-160 overload hashes UTF-16 bytes, so the same
 * text reaches MD5 and the other digests as different bytes. Each digest has a byte-array overload
 * that does the actual hashing.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace RENLEREN.Common
{     
    public class Krypto
    {
        public Krypto() 
        {
     
        }

        /// <summary>
        /// Reverse Base64 conversion
        /// </summary>
        public static string CustomEncrypt1(string textToEncrypt)
        {
            if (textToEncrypt == null)
                return textToEncrypt;

            // Encodes first and reverses second; e.g. "ab" becomes bytes 61 62, then Base64
            // "YWI=", then the result "=IWY".
            string ctext = Base64Encrypt(textToEncrypt);
            return StringHelper.ReverseString(ctext);
        }

        /// <summary>
        /// Reverse Base64 conversion
        /// </summary>
        public static string CustomDecrypt1(string textToDecrypt)
        {
            if (textToDecrypt == null)
                return textToDecrypt;

            // The reversal must be undone before decoding, because reversed text can start with
            // '=' padding, as "=IWY" does, and Convert.FromBase64String rejects that.
            string ctext = StringHelper.ReverseString(textToDecrypt);
            return Base64Decrypt(ctext);
        }


        public static string Base64Encrypt(string texto)
        {
            // Encoding.Default is the platform's default encoding, so text must be decoded under
            // the same default for characters outside ASCII to round-trip.
            return Base64Encrypt(texto, System.Text.Encoding.Default);
        }

        public static string Base64Encrypt(string texto, System.Text.Encoding encoding)
        {
            byte[] buffer = encoding.GetBytes(texto);
            return Convert.ToBase64String(buffer);
        }

        public static string Base64Decrypt(string texto)
        {
            return Base64Decrypt(texto, System.Text.Encoding.Default);
        }

        public static string Base64Decrypt(string texto, System.Text.Encoding encoding)
        {
            // Null passes through as null; text that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            if (texto == null)
                return null;

            byte[] buffer = Convert.FromBase64String(texto);
            return encoding.GetString(buffer);
        }

        #region MD5
        public static string Md5Encrypt(string input)
        {
           // MD5 hashes the Encoding.Default bytes and yields 16 bytes, written below as 32
           // lowercase hex characters.
           byte[] returnBytes = System.Security.Cryptography.MD5CryptoServiceProvider.Create().ComputeHash(
                 System.Text.Encoding.Default.GetBytes(input));

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < returnBytes.Length; i++)
                sb.Append(returnBytes [i].ToString("x2"));
            return sb.ToString();
        }
        #endregion

        #region SHA1 Encryption
        public static string SHA1Encrypt(string text)
        {
            // Encoding.Unicode is UTF-16 little-endian, so each character contributes two bytes;
            // "A" is hashed as 41 00.
            return SHA1Encrypt(System.Text.Encoding.Unicode.GetBytes(text));

        }

        /// <summary>
        /// Hashes exactly the bytes given, for callers that choose their own encoding; the hasher
        /// is disposed when the using block ends.
        /// </summary>
        public static string SHA1Encrypt(byte[] text)
        {
            string val = "";
            using (System.Security.Cryptography.SHA1Managed SHA1Transform = new System.Security.Cryptography.SHA1Managed())
            {
                byte[] buffer = SHA1Transform.ComputeHash(text);

                foreach (byte b in buffer)
                {
                    // Each byte becomes two lowercase hex digits, so the 20-byte SHA-1 digest
                    // gives a 40-character string; 0x0A becomes "0a".
                    val = val + string.Format("{0:x2}", b);
                }

                return val;
            }
        }
        #endregion

        #region SHA256 Encryption
        public static string SHA256Encrypt(string text)
        {
            return SHA256Encrypt(System.Text.Encoding.Unicode.GetBytes(text));

        }

        public static string SHA256Encrypt(byte[] text)
        {
            string val = "";
            using (System.Security.Cryptography.SHA256Managed SHA256Transform = new System.Security.Cryptography.SHA256Managed())
            {
                byte[] buffer = SHA256Transform.ComputeHash(text);

                foreach (byte b in buffer)
                {
                    // 32 digest bytes give 64 hex characters.
                    val = val + string.Format("{0:x2}", b);
                }

                return val;
            }
        }
        #endregion

        #region SHA384 Encryption
        public static string SHA384Encrypt(string text)
        {
            return SHA384Encrypt(System.Text.Encoding.Unicode.GetBytes(text));

        }

        public static string SHA384Encrypt(byte[] text)
        {
            string val = "";
            using (System.Security.Cryptography.SHA384Managed SHA384Transform = new System.Security.Cryptography.SHA384Managed())
            {
                byte[] buffer = SHA384Transform.ComputeHash(text);

                foreach (byte b in buffer)
                {
                    // 48 digest bytes give 96 hex characters.
                    val = val + string.Format("{0:x2}", b);
                }

                return val;
            }
        }
        #endregion

        #region SHA512 Encryption
        public static string SHA512Encrypt(string text)
        {
            return SHA512Encrypt(System.Text.Encoding.Unicode.GetBytes(text));
        }

        public static string SHA512Encrypt(byte[] text)
        {
            string val = "";
            using (System.Security.Cryptography.SHA512Managed SHA512Transform = new System.Security.Cryptography.SHA512Managed())
            {
                byte[] buffer = SHA512Transform.ComputeHash(text);

                foreach (byte b in buffer)
                {
                    // 64 digest bytes give 128 hex characters.
                    val = val + string.Format("{0:x2}", b);
                }

                return val;
            }
        }
        #endregion

        #region RIPEMD160 Encryption
        public static string RIPEMD160Encrypt(string text)
        {
            return RIPEMD160Encrypt(System.Text.Encoding.Unicode.GetBytes(text));
        }

        public static string RIPEMD160Encrypt(byte[] text)
        {
            string val = "";
            using (System.Security.Cryptography.RIPEMD160Managed RIPEMD160Transform = new System.Security.Cryptography.RIPEMD160Managed())
            {
                byte[] buffer = RIPEMD160Transform.ComputeHash(text);

                foreach (byte b in buffer)
                {
                    // RIPEMD-160, like SHA-1, gives 20 bytes and so 40 hex characters.
                    val = val + string.Format("{0:x2}", b);
                }

                return val;
            }
        }
        #endregion
    }
}
