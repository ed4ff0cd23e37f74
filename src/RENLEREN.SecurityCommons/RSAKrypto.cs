/*
 * Provides RSA key generation, encryption and decryption, using a fresh CSP provider for each
 * call. Overloads are layered from raw bytes to base64 text: EncryptText UTF-8 encodes the data,
 * encrypts it with the base64 public key and returns base64, and DecryptText reverses each step.
 * Keys are CSP blobs, either raw or in the base64 form produced by KryptoAsymmetricKeys.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RENLEREN.SecurityCommons
{
    public static class RSAKrypto
    {
        #region Métodos
        #region Help
        private static RSACryptoServiceProvider CreateRSAProvider()
        {
            return new RSACryptoServiceProvider(new CspParameters() { ProviderType = 1 /* PROV_RSA_FULL */});
        }
        #endregion

        public static KryptoAsymmetricKeys GenerateKeys()
        {
            using (RSACryptoServiceProvider rsa = CreateRSAProvider())
            {
                // ExportCspBlob(false) yields the public-only blob, and true adds the private
                // parts. The provider is disposed after export, so the pair exists only in the
                // returned object.
                return new KryptoAsymmetricKeys(rsa.ExportCspBlob(false), rsa.ExportCspBlob(true));
            }
        }

        public static byte[] Encrypt(byte[] publicKey, byte[] data)
        {
            using (RSACryptoServiceProvider rsa = CreateRSAProvider())
            {
                rsa.ImportCspBlob(publicKey);
                // Passing false selects PKCS#1 v1.5 padding, so the data must fit in one block:
                // the key size in bytes minus 11, for example 117 bytes for a 1024-bit key.
                return rsa.Encrypt(data, false);
            }
        }

        public static byte[] Encrypt(String publicKey, byte[] data)
        {
            return RSAKrypto.Encrypt(RSAKrypto.TextToBytes(publicKey, true), data);
        }

        public static string EncryptText(String publicKey, String data)
        {
            return RSAKrypto.BytesToText(RSAKrypto.Encrypt(publicKey, Encoding.UTF8.GetBytes(data)), true);
        }

        public static byte[] Decrypt(byte[] privateKey, byte[] encryptedBytes)
        {
            using (RSACryptoServiceProvider rsa = CreateRSAProvider())
            {
                rsa.ImportCspBlob(privateKey);
                return rsa.Decrypt(encryptedBytes, false);
            }
        }

        public static byte[] Decrypt(String privateKeyBase64, byte[] encryptedBytes)
        {
            return RSAKrypto.Decrypt(RSAKrypto.TextToBytes(privateKeyBase64, true), encryptedBytes);
        }

        public static String DecryptText(String privateKeyBase64, String encryptedText)
        {
            // The text must be the base64 produced by EncryptText, and the decrypted bytes are
            // read back as UTF-8.
            return RSAKrypto.BytesToText(RSAKrypto.Decrypt(privateKeyBase64, RSAKrypto.TextToBytes(encryptedText, true)));
        }

        private static String BytesToText(byte[] text, bool base64 = false)
        {
            if (base64 == false)
            {
                return Encoding.UTF8.GetString(text, 0, text.Length);
            }
            else
            {
                return Convert.ToBase64String(text);
            }
        }

        private static byte[] TextToBytes(String text, bool base64 = false)
        {
            if (base64 == false)
            {
                return Encoding.UTF8.GetBytes(text);
            }
            else
            {
                return Convert.FromBase64String(text);
            }
        }
        #endregion
    }
}
