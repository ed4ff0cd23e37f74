/*
 * Encrypts and decrypts strings with a passphrase. Each call derives a 256-bit key from the
 * passphrase and a random salt via Rfc2898DeriveBytes with 1000 iterations, then runs Rijndael in
 * CBC mode with PKCS7 padding. Encrypt emits base64 of salt, IV and ciphertext in that order, and
 * Decrypt splits that layout back apart, so both must agree on Keysize. A fresh salt and IV on
 * each call mean the same text and passphrase give different output every time.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RENLEREN.SecurityCommons
{
    public static class RijndaelKrypto
    {
        #region Atributos...
        /// <summary>
        /// Used in bits for the key and block size and, divided by 8, as the 32-byte length of the
        /// salt, IV and derived key. A 256-bit block is Rijndael-only, so AES implementations,
        /// fixed at 128-bit blocks, cannot read this output.
        /// </summary>
        private const Int32 Keysize = 256;
        private const Int32 DerivationIterations = 1000;
        #endregion

        #region Métodos...
        public static String Encrypt(String plainText, String passPhrase)
        {
            var saltStringBytes = Generate256BitsOfRandomEntropy();
            var ivStringBytes = Generate256BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);

                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the last padded block before memoryStream
                                // is read. PKCS7 pads to a multiple of 32 bytes, so 10 bytes of
                                // text become 32 bytes of ciphertext. With salt and IV that is 96
                                // bytes in all, or 128 base64 characters.
                                cryptoStream.FlushFinalBlock();

                                var cipherTextBytes = saltStringBytes.Concat(ivStringBytes).ToArray().Concat(memoryStream.ToArray()).ToArray();

                                memoryStream.Close();
                                cryptoStream.Close();

                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        public static String Decrypt(String cipherText, String passPhrase)
        {
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);

            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
            // Everything after the first 64 bytes is ciphertext. A wrong passphrase derives a
            // different key, and padding removal then normally throws.
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);

                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The ciphertext length bounds the plaintext because padding only
                                // adds bytes, and decryptedByteCount trims the buffer's unused
                                // tail.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                                memoryStream.Close();
                                cryptoStream.Close();

                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Help...
        private static Byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[Keysize / 8]; // 32 Bytes will give us 256 bits.

            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(randomBytes);
            }

            return randomBytes;
        }
        #endregion
    }
}
