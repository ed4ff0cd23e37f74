/*
 * Covers file helpers, compression, MIME parsing, hashing and encoding helpers, certificate
 * lookup, symmetric and RSA encryption, and the security request and token models. Files are
 * written to a per-instance temporary directory and read back. Digests are compared with known
 * values for the text abc. The certificate test creates a self-signed certificate with the openssl
 * command and adds it to the machine's TrustedPeople store, removing it again in a finally block.
 * The model tests round-trip through tab-delimited text and XML, and check the exceptions raised
 * for too few fields or null input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RENLEREN.Common.Helpers;
using RENLEREN.SecurityCommons;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class FilesAndCryptoTests
    {
        /// <summary>
        /// A temporary directory for each test instance keeps file names such as abc.txt from
        /// clashing between tests.
        /// </summary>
        private readonly string _dir = TestPostgres.NewTempDirectory();

        [Fact]
        public void FileHelper_ReadsSavesHashesAndNames()
        {
            string utf8 = Path.Combine(_dir, "utf8.txt");
            FileHelper.SaveStringFile(utf8, "ação");
            string latin1 = Path.Combine(_dir, "latin1.txt");
            // These are ISO-8859-1 bytes, so reading them back correctly needs that encoding
            // passed in. The UTF-8 file reads correctly with the default.
            FileHelper.SaveFile(latin1, Encoding.GetEncoding("ISO-8859-1").GetBytes("ação"));

            Assert.Equal("ação", FileHelper.ReadTextFile(utf8).Conteudo);
            Assert.Equal("ação", FileHelper.ReadTextFile(latin1, Encoding.GetEncoding("ISO-8859-1")).Conteudo);
            // Nome holds only the file name, whatever encoding is used to read the content.
            Assert.Equal("latin1.txt", FileHelper.ReadTextFile(latin1, Encoding.ASCII).Nome);
            Assert.Equal("olá", FileHelper.ReadTextFileFromBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes("olá")), "b64.txt").Conteudo);

            File.WriteAllText(Path.Combine(_dir, "abc.txt"), "abc");
            // GetMD5 returns lowercase hex and ComputeHash returns uppercase. The byte-array
            // overload called with false separates each byte pair with dashes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileHelper.GetMD5(Path.Combine(_dir, "abc.txt")));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", FileHelper.ComputeHash(Path.Combine(_dir, "abc.txt"), FileHashTypes.SHA1));
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", FileHelper.ComputeHash(Encoding.ASCII.GetBytes("abc"), FileHashTypes.MD5, false));

            // abc.txt already exists in the directory, so a (1) suffix is added. novo.txt does not
            // exist and is returned unchanged.
            Assert.Equal("abc(1).txt", FileHelper.GenerateUniqueName(_dir, "abc.txt"));
            Assert.Equal("novo.txt", FileHelper.GenerateUniqueName(_dir, "novo.txt"));
            // The thumbnail name inserts .thumb before the extension and keeps the same directory.
            Assert.Equal(Path.Combine("/a", "foto.thumb.png"), FileHelper.GetThumbnailName("/a/foto.png"));
            // The colon and question mark become underscores, and this name starting with con gets
            // a leading underscore.
            Assert.Equal("_con.a_b_c.txt", FileHelper.NormalizeName("con.a:b?c.txt"));
            // With true, + and & are replaced by underscores as well.
            Assert.Equal("a_b_c", FileHelper.NormalizeName("a+b&c", true));
            // 1536 bytes is 1.5 KB. Replacing the comma makes the check independent of the
            // culture's decimal separator.
            Assert.Equal("1.5 KB", FileHelper.GetPrettySize(1536).Replace(",", "."));
            // Zero bytes is written as 0B, with no space.
            Assert.Equal("0B", FileHelper.GetFileSizeRepresentation(0));
            Assert.True(FileHelper.IsImageFile("x.JPG"));
            Assert.False(FileHelper.IsPlainTextFile("x.exe"));

            string created = Path.Combine(_dir, "criado", "sub");
            // The parent criado does not exist yet, and the nested path is still created.
            FileHelper.TryCreateDir(created, true);
            Assert.True(Directory.Exists(created));
            // Deleting the parent directory removes the nested sub directory with it.
            FileHelper.TryDeleteDir(Path.Combine(_dir, "criado"));
            FileHelper.TryDeleteFile(utf8);
            Assert.False(Directory.Exists(created) || File.Exists(utf8));
        }

        [Fact]
        public void Compressor_RoundTripsAndRejectsCorruptInput()
        {
            // Two hundred repeats of one word compress well, so the output must be shorter than
            // the input.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("RENLEREN ", 200)));
            byte[] compressed = Compressor.Compress(data);

            Assert.True(compressed.Length < data.Length);
            Assert.Equal(data, Compressor.Decompress(compressed));
            // Input that is not valid compressed data yields an empty array instead of an
            // exception.
            Assert.Empty(Compressor.Decompress(new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public void Decoding_AndMimeParts()
        {
            Assert.Equal("Olá mundo", Decoding.QuotedPrintableToString("Ol=E1_mundo"));
            // The encoding name B selects Base64. With a null encoding name the text is returned
            // unchanged.
            Assert.Equal("texto", Decoding.AnyToString(Convert.ToBase64String(Encoding.UTF8.GetBytes("texto")), "B"));
            Assert.Equal("x", Decoding.AnyToString("x", null));

            // A blank line separates the headers from the body. The filename is an encoded word
            // that the part decodes.
            var part = new MIMEPart("Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n" +
                "Content-Disposition: attachment; filename=\"=?ISO-8859-1?Q?relat=F3rio.txt?=\"\r\n\r\nY29udGV1ZG8=");
            Assert.Equal("text/plain", part.Content_Type);
            Assert.Equal("utf-8", part.Content_Charset);
            Assert.Equal("base64", part.Content_Transfer_Encoding);
            Assert.Equal("attachment", part.Content_Disposition);
            Assert.Equal("relatório.txt", part.Filename);
            // Content keeps its transfer encoding; the part does not decode the body.
            Assert.Equal("Y29udGV1ZG8=", part.Content);
            // A part with only a Content-Type header still parses.
            Assert.Equal("text/plain", new MIMEPart("Content-Type: text/plain\r\n\r\nx").Content_Type);
        }

        [Fact]
        public void Krypto_KnownDigestsAndRoundTrips()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Krypto.Md5Encrypt("abc"));
            // The expected SHA-256 is computed here from the UTF-16 bytes of the text
            // (Encoding.Unicode) and written as lowercase hex by Hex.
            Assert.Equal(Hex(new System.Security.Cryptography.SHA256Managed().ComputeHash(Encoding.Unicode.GetBytes("abc"))), Krypto.SHA256Encrypt("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Krypto.SHA1Encrypt(Encoding.ASCII.GetBytes("abc")));
            // SHA-384 and SHA-512 yield 48 and 64 bytes, so 96 and 128 hex characters.
            Assert.Equal(96, Krypto.SHA384Encrypt("abc").Length);
            Assert.Equal(128, Krypto.SHA512Encrypt("abc").Length);
            Assert.Equal("8eb208f7e05d987a9b044a8e98c6b087f15a0bfc", Krypto.RIPEMD160Encrypt(Encoding.ASCII.GetBytes("abc")));

            Assert.Equal("c2VuaGE=", Krypto.Base64Encrypt("senha"));
            // CustomDecrypt1 must reverse CustomEncrypt1, and it returns null for null input.
            Assert.Equal("=EGauV2c", Krypto.CustomEncrypt1("senha"));
            Assert.Equal("senha", Krypto.CustomDecrypt1(Krypto.CustomEncrypt1("senha")));
            Assert.Null(Krypto.CustomDecrypt1(null));
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        [Fact]
        public void CertificadoDigital_FindsTheCertificateBySerialNumber()
        {
            string pem = Path.Combine(_dir, "cert.pem");
            // openssl writes a self-signed certificate and an unencrypted key, valid for two days.
            // The key file is not used afterwards.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout \"" + Path.Combine(_dir, "key.pem") + "\" -out \"" + pem + "\" -days 2 -subj /CN=RenlerenTeste");
            var cert = new X509Certificate2(pem);
            // The certificate is added to the machine-wide store, so the finally block must remove
            // it even when an assertion fails.
            var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
            try
            {
                Assert.Equal(cert.Thumbprint, CertificadoDigital.GetCertificado(cert.SerialNumber).Thumbprint);
                // An unknown serial number throws a plain Exception with this message. An empty
                // serial number throws ArgumentNullException.
                Assert.Equal("Nenhum certificado digital foi encontrado ou certificado vencido ", Assert.Throws<Exception>(() => CertificadoDigital.GetCertificado("00AB")).Message);
                Assert.Throws<ArgumentNullException>(() => CertificadoDigital.GetCertificado(""));
            }
            finally
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
            }
        }

        private static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Reading all of standard error before WaitForExit keeps a full pipe from blocking
                // the child process.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void SecurityCrypto_RoundTripsAndAWrongKeyFails()
        {
            string cipher = RijndaelKrypto.Encrypt("segredo", "frase");
            Assert.Equal("segredo", RijndaelKrypto.Decrypt(cipher, "frase"));
            // A wrong passphrase may throw or may yield other text. DecryptOrNull turns the
            // exception into null, so either outcome passes.
            Assert.NotEqual("segredo", DecryptOrNull(() => RijndaelKrypto.Decrypt(cipher, "outra")));

            // One key pair serves both RSAKrypto and AuthTokenKrypto.
            KryptoAsymmetricKeys keys = RSAKrypto.GenerateKeys();
            Assert.Equal("token", RSAKrypto.DecryptText(keys.PrivateKey, RSAKrypto.EncryptText(keys.PublicKey, "token")));
            string authToken = AuthTokenKrypto.EncryptText(keys.PublicKey, "usuario\t123");
            // The auth token text must contain no + character and still decrypt, including its
            // tab.
            Assert.DoesNotContain("+", authToken);
            Assert.Equal("usuario\t123", AuthTokenKrypto.DecryptText(keys.PrivateKey, authToken));
            // A private key from a freshly generated pair must not recover text encrypted for the
            // first pair.
            Assert.NotEqual("x", DecryptOrNull(() => RSAKrypto.DecryptText(RSAKrypto.GenerateKeys().PrivateKey, RSAKrypto.EncryptText(keys.PublicKey, "x"))));
            Assert.Throws<ArgumentNullException>(() => new KryptoAsymmetricKeys((string)null, "x"));
        }

        /// <summary>A wrong key either fails or gives other text (PKCS padding can pass by chance).</summary>
        private static string DecryptOrNull(Func<string> decrypt)
        {
            try
            {
                return decrypt();
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Only CryptographicException becomes null; any other exception still fails the
                // test.
                return null;
            }
        }

        [Fact]
        public void SecurityModels_RoundTripAsDelimitedTextAndXml()
        {
            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            var request = new AuthenticationRequest { UserName = "ana", Password = "p", CreationTime = when, IP = "127.0.0.1", EncryptedPassword = true };
            var requestBack = AuthenticationRequest.FromDelimitedString(request.ToDelimitedString());
            // All five fields survive the delimited round trip, including the CreationTime and the
            // bool EncryptedPassword.
            Assert.Equal(new object[] { "ana", "p", when, "127.0.0.1", true }, new object[] { requestBack.UserName, requestBack.Password, requestBack.CreationTime, requestBack.IP, requestBack.EncryptedPassword });
            Assert.Equal("ana", AuthenticationRequest.FromXmlString(request.ToXmlString()).UserName);
            // Hand-written text with six tab-separated fields, a leading version field included,
            // parses with the time taken from its text.
            Assert.Equal(when, AuthenticationRequest.FromDelimitedString("1.0\tana\tp\t2024-05-06 07:08:09\tip\t0").CreationTime);
            // Three fields are too few and raise ArgumentOutOfRangeException; null input raises
            // ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => AuthenticationRequest.FromDelimitedString("1\t2\t3"));
            Assert.Throws<ArgumentNullException>(() => AuthenticationRequest.FromDelimitedString(null));

            var change = new ChangePasswordRequest { UserName = "ana", Password = "a", NewPassword = "b", CreationTime = when, IP = "ip" };
            Assert.Equal("b", ChangePasswordRequest.FromDelimitedString(change.ToDelimitedString()).NewPassword);
            Assert.Equal("b", ChangePasswordRequest.FromXmlString(change.ToXmlString()).NewPassword);
            // Two fields are too few for a password-change request.
            Assert.Throws<ArgumentOutOfRangeException>(() => ChangePasswordRequest.FromDelimitedString("a\tb"));

            // CreationTime is converted to UTC before the round trip.
            var token = new AuthenticationToken { UserName = "ana", SessionID = "s1", CreationTime = when.ToUniversalTime(), Expiration = TimeSpan.FromMinutes(5) };
            var tokenBack = AuthenticationToken.FromDelimitedString(token.ToDelimitedString());
            Assert.Equal(new object[] { "ana", "s1", TimeSpan.FromMinutes(5) }, new object[] { tokenBack.UserName, tokenBack.SessionID, tokenBack.Expiration });
            // Four fields, with no expiration field, leave Expiration null; two fields are too
            // few.
            Assert.Null(AuthenticationToken.FromDelimitedString("v\tana\ts\t2024-05-06 07:08:09").Expiration);
            Assert.Throws<ArgumentOutOfRangeException>(() => AuthenticationToken.FromDelimitedString("v\tana"));
            // A new token's Version defaults to the assembly's version.
            Assert.Equal(SecurityCommonsInfo.AssemblyVersion.ToString(), new AuthenticationToken().Version);
        }

        [Fact]
        public void AuthenticationToken_RoundTripsAsXml_AndAFractionalExpirationAsText()
        {
            // An expiration of 90.5 seconds loses its half second in both XML and delimited form,
            // so 90 seconds come back.
            var token = new AuthenticationToken { UserName = "ana", SessionID = "s1", CreationTime = new DateTime(2024, 5, 6, 7, 8, 9), Expiration = TimeSpan.FromSeconds(90.5) };

            AuthenticationToken back = AuthenticationToken.FromXmlString(token.ToXmlString());
            Assert.Equal(new object[] { "ana", "s1", token.CreationTime, TimeSpan.FromSeconds(90) }, new object[] { back.UserName, back.SessionID, back.CreationTime, back.Expiration });
            // A token with no Expiration keeps Expiration null through the XML round trip.
            Assert.Null(AuthenticationToken.FromXmlString(new AuthenticationToken { UserName = "bia" }.ToXmlString()).Expiration);
            Assert.Equal(TimeSpan.FromSeconds(90), AuthenticationToken.FromDelimitedString(token.ToDelimitedString()).Expiration);
        }
    }
}
