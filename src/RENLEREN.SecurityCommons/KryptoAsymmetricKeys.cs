/*
 * Holds one key pair in both base64 text and raw byte form. Each constructor fills the form it was
 * not given, so all four properties are set after construction. RSAKrypto.GenerateKeys builds it
 * from exported CSP blobs.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    public class KryptoAsymmetricKeys
    {
        #region Properties and fields
        public String PublicKey { get; private set; }
        public String PrivateKey { get; private set; }
        public Byte[] PublicKeyBytes { get; private set; }
        public Byte[] PrivateKeyBytes { get; private set; }
        #endregion

        public KryptoAsymmetricKeys(String publicKey, String privateKey)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException("publicKey");
            }

            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }

            this.PublicKey = publicKey;
            this.PrivateKey = privateKey;

            // Invalid base64 in either string throws FormatException here, after both null checks
            // have passed.
            this.PublicKeyBytes = Convert.FromBase64String(publicKey);
            this.PrivateKeyBytes = Convert.FromBase64String(this.PrivateKey);
        }

        public KryptoAsymmetricKeys(Byte[] publicKey, Byte[] privateKey)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException("publicKey");
            }

            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }

            this.PublicKey = Convert.ToBase64String(publicKey);
            this.PrivateKey = Convert.ToBase64String(privateKey);

            // The arrays passed in are stored as given, so later changes by the caller show
            // through the byte properties.
            this.PublicKeyBytes = publicKey;
            this.PrivateKeyBytes = privateKey;
        }
    }
}
