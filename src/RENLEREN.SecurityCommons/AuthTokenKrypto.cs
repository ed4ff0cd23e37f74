/*
 * Wraps RSAKrypto so its base64 text can travel where '+' and '/' are awkward. Encryption swaps
 * them for '_' and '$', and decryption swaps them back before decoding. Keys may arrive in either
 * alphabet. Plain base64 never holds '_' or '$', so finding one marks a key as swapped, and it is
 * restored before use.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    public static class AuthTokenKrypto
    {
        #region Métodos...
        public static string EncryptText(String publicKey, String data)
        {
            if (publicKey.Contains("_") || publicKey.Contains("$"))
            {
                publicKey = CustomDecrypt(publicKey);
            }

            return CustomEncrypt(RSAKrypto.EncryptText(publicKey, data));
        }

        public static string DecryptText(String privateKey, String encryptedText)
        {
            if (privateKey.Contains("_") || privateKey.Contains("$"))
            {
                privateKey = CustomDecrypt(privateKey);
            }

            return RSAKrypto.DecryptText(privateKey, CustomDecrypt(encryptedText));
        }
        #endregion

        #region Help...
        private static String CustomEncrypt(String text)
        {
            return text.Replace("+", "_").Replace("/", "$");
        }

        private static String CustomDecrypt(String text)
        {
            return text.Replace("_", "+").Replace("$", "/");
        }
        #endregion
    }
}
