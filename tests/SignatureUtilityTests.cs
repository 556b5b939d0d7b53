/*
 * Tests SignatureUtility: RSA signature checks on XML text, SHA-512 file hash comparison, and
 * conversion of a PEM public key into .NET RSA XML. Keys and expected values come from files in a
 * data folder beside the test output. DataFile locates them, and SchemaValidatorTests uses it too.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using appupdatercommon.utilities;
using Xunit;

namespace appupdatercommon.tests
{
    public class SignatureUtilityTests
    {
        /// <summary>
        /// {0} is the signature attribute's value and {1} a file name, so the same template builds
        /// the signed, placeholder and changed texts.
        /// </summary>
        private const string Manifest = "<Manifest signature=\"{0}\"><File name=\"{1}\" /></Manifest>";

        [Fact]
        public void ValidateSignatureFromXmlAcceptsTheSignedTextAndRejectsAChangedOne()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // The signed bytes are the manifest with its signature set to "0", the value later
                // passed to ValidateSignatureFromXml. For the check to pass, it must hash the text
                // with the signature attribute set back to that value.
                byte[] hash = SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(string.Format(Manifest, "0", "setup.exe")));
                // The signature is uppercase hex, with the dashes that BitConverter inserts
                // removed.
                string signature = BitConverter.ToString(rsa.SignHash(hash, CryptoConfig.MapNameToOID("SHA512"))).Replace("-", "");
                // Passing false exports only the modulus and exponent.
                string publicKey = rsa.ToXmlString(false);
                string error;

                Assert.True(SignatureUtility.ValidateSignatureFromXml(string.Format(Manifest, signature, "setup.exe"), "Manifest", publicKey, "signature", "0", out error));
                Assert.Equal("", error);
                // A changed file name changes the hashed text, so the same signature no longer
                // verifies.
                Assert.False(SignatureUtility.ValidateSignatureFromXml(string.Format(Manifest, signature, "other.exe"), "Manifest", publicKey, "signature", "0", out error));
            }
        }

        [Fact]
        public void ValidateFileHashMatchesTheSha512HexInEitherCase()
        {
            byte[] file = Encoding.UTF8.GetBytes("file contents");
            string hex = BitConverter.ToString(SHA512.Create().ComputeHash(file)).Replace("-", "");

            Assert.True(SignatureUtility.ValidateFileHash(file, hex.ToUpperInvariant()));
            // Both cases pass, so the hex comparison ignores case.
            Assert.True(SignatureUtility.ValidateFileHash(file, hex.ToLowerInvariant()));
            Assert.False(SignatureUtility.ValidateFileHash(Encoding.UTF8.GetBytes("other contents"), hex));
        }

        [Fact]
        public void OpenSslKeyToXmlGivesTheModulusAndExponentOpenSslPrints()
        {
            string error;
            string xml = SignatureUtility.OpenSslKeyToXml(File.ReadAllText(DataFile("public.pem")), out error);

            XElement key = XElement.Parse(xml);
            string modulus = BitConverter.ToString(Convert.FromBase64String(key.Element("Modulus").Value)).Replace("-", "");
            // The data file holds a Modulus= line of uppercase hex, the same form BitConverter
            // produces.
            Assert.Equal(File.ReadAllText(DataFile("public.modulus")).Trim(), "Modulus=" + modulus);
            // The bytes 01 00 01 are the exponent 65537 in big-endian order.
            Assert.Equal(new byte[] { 0x01, 0x00, 0x01 }, Convert.FromBase64String(key.Element("Exponent").Value));
        }

        [Fact]
        public void OpenSslKeyToXmlGivesEmptyForTextThatIsNotAKey()
        {
            string error;
            Assert.Equal("", SignatureUtility.OpenSslKeyToXml("not a key!", out error));
            Assert.NotEqual("", error);

            // Base64 of bytes that do not form a key also gives an empty string.
            Assert.Equal("", SignatureUtility.OpenSslKeyToXml(Convert.ToBase64String(Enumerable.Repeat((byte)0x30, 64).ToArray()), out error));
        }

        /// <summary>
        /// Builds the path to a file in the data folder of the test output.
        /// </summary>
        internal static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }
    }
}
