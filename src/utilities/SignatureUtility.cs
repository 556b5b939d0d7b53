using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Globalization;
using System;

//one thing to note about the signature is that it is for the hash, 
//so to verify the signature, you must hash the data first and then call the method

namespace appupdatercommon.utilities
{
    public static class SignatureUtility
    {
        /**
        * Determines if the XML has a valid signature where the signature is retrieved from the xml itself using the specified tag name and attribute
        * :param xml: The Xml to be verified
        * :param tag: The tag name contianing the signature
        * :param publicKey: The public key used to verify the signature
        * :param error: A buffer containing any error that may have occurred
        * :return: True if the signature exists and is valid, otheriwse, false
        * */
        public static bool ValidateSignatureFromXml(string xml, string tag, string xmlPublicKey, string attribute, string replaceValue, out string error)
        {
            // The signature attribute is replaced with replaceValue before hashing, because the
            // signature cannot cover its own text. The signer must hash the document with the same
            // placeholder in place.
            string signature;
            // If the tag or attribute is not found, both the text and the signature are empty, so
            // the check fails.
            string newXml = ExtractAndReplaceValue(xml, tag, attribute, replaceValue, out signature);
            byte[] hash = ComputeHash(newXml);
            return ValidateSignature(hash, signature, xmlPublicKey, out error);
        }

        public static bool ValidateFileHash(byte[] file, string hash)
        {
            // The hex digest is compared without dashes and ignoring case, so an uppercase or
            // lowercase expected hash both match.
            string hashNoDash = BitConverter.ToString(ComputeHash(file)).Replace("-", "");
            return hashNoDash.ToLowerInvariant() == hash.ToLowerInvariant();
        }

        public static byte[] ComputeHash(byte[] data)
        {
            return (ContentValidationUtility.ComputeSHA512Hash(data));
        }

        static bool ValidateSignature(byte[] hash, string signature, string xmlPublicKey, out string error)
        {
            error = "";
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
            {
                try
                {
                    provider.FromXmlString(xmlPublicKey);
                    // The signature is read as hex, two characters per byte. An odd length makes
                    // Substring throw, and that is reported through error.
                    byte[] sig = ConvertToByteArray(signature);
                    string oid = CryptoConfig.MapNameToOID("SHA512");
                    // The OID tells VerifyHash that the hash is SHA-512. The hash passed in must
                    // be the 64-byte digest, not the raw data.
                    return provider.VerifyHash(hash, oid, sig);
                }
                catch (Exception ex)
                {
                    error = "Error occurred while validating the signature: " + ex.Message;
                }
            }
            return false;
        }

        static byte[] ConvertToByteArray(string s)
        {
            var buff = new List<byte>();
            for (int i = 0; i < s.Length; i += 2)
            {
                string sub = s.Substring(i, 2);
                byte b = Byte.Parse(sub, NumberStyles.HexNumber);
                buff.Add(b);
            }
            return buff.ToArray();
        }

        static byte[] ComputeHash(string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            return (ContentValidationUtility.ComputeSHA512Hash(bytes));
        }

        static string ExtractAndReplaceValue(string xml, string tag, string attribute, string replaceValue, out string signature)
        {
            // The match is lazy, so the first occurrence of the tag that carries the attribute is
            // used. Tag and attribute go into the pattern unescaped.
            string expression = "\\<" + tag + ".+?" + attribute + "=(?<value>['\"].+?['\"])";
            Regex regex = new Regex(expression);
            var m = regex.Match(xml);
            if (m.Success)
            {
                Group g = m.Groups["value"];
                signature = g.Value.Replace("'", "");
                signature = signature.Replace("\"", "");
                // Index + 1 and Length - 1 keep the opening and closing quotes, so only the text
                // between them is replaced.
                return (xml.Substring(0, g.Index + 1) + replaceValue + xml.Substring(g.Index + g.Length - 1));
            }
            signature = "";
            return "";
        }

        /// <summary>
        /// Takes a PEM exported public key (filename.key) and converts it to
        /// key XML that is used by .NET.  
        /// </summary>
        /// <param name="openSslKey"></param>
        /// <returns></returns>
        /// <remarks>
        /// 
        /// MIIBCgKCAQEAxXVjBmW86yhuMthYNKEdsT0QE+/5aAsFRH+ShKtxT0sUlCredg7U
        /// 1x+nA87IxYnTQX4/dAgb179ofuyr+LqFK/RcYe1Xa0phs2jNpXAtQQxYqBAXBXuT
        /// W8fImcJHcK9n8fBuzZNckkH55DF+1/k2D1k0Cfgiu22xsNywdzLoFUsbFo9Xi9BR
        /// uFu34o/2eEAieVmPvlErERsaKEHqHrV3DSv4HsrE5vyk6FNz0PQBuRen4xgBsC4k
        /// OpN5I2asvPP9D+vDDk7bRqwTOzZ4Ea5oo3ce9ZG87QPbVMGHc0I8R2v8p0XBPytW
        /// 5D8QX3ks03UpDS6/UH0xd6OvzIMGBcT9pQIDAQAB
        /// 
        /// [SEQUENCE]{
        ///     [SEQUENCE]{
        ///         0x06092a864886f70d010101 -or- [OID('1.2.840.113549.1.1.1')]
        ///         0x0500 -or- NULL
        ///     }
        ///     [BIT STRING]{
        ///         [SEQUENCE]{
        ///             [INTEGER] - Modulus     <------- ASSUMED TO BE 0 PREFIXED OR EXTENDED
        ///             [INTEGER] - Exponent
        ///         }
        ///     }
        /// }
        /// </remarks>
        public static string OpenSslKeyToXml(string openSslKey, out string error)
        {
            error = "";
            byte[] buffer;
            StringBuilder base64 = new StringBuilder(openSslKey);
            base64.Replace("-----BEGIN PUBLIC KEY-----", "");
            base64.Replace("-----END PUBLIC KEY-----", "");

            // convert the base64 to a byte array
            try
            {
                buffer = Convert.FromBase64String(base64.ToString());
            }
            catch (FormatException fex)
            {
                error = fex.Message;
                return "";
            }

            BinaryReader br = new BinaryReader(new MemoryStream(buffer));
            try
            {
                ushort twoBytes = br.ReadUInt16();
                // The values are little-endian reads of the tag byte followed by a long-form
                // length byte. For example, the bytes 30 81 read as 0x8130: SEQUENCE with a
                // one-byte length. 0x8230 means a two-byte length. Either length is skipped.
                if (twoBytes == 0x8130)
                    br.ReadByte();	// advance 1 byte
                else if (twoBytes == 0x8230)
                    br.ReadInt16(); // advance 2 bytes
                else
                    return "";

                // This is the 15-byte AlgorithmIdentifier SEQUENCE holding the rsaEncryption OID
                // and a NULL. It is compared against the fixed tables below.
                byte[] seqOid = br.ReadBytes(15);
                if (!CompareBytearrays(seqOid, seqOidA) && !CompareBytearrays(seqOid, seqOidB))
                    return "";

                twoBytes = br.ReadUInt16();
                if (twoBytes == 0x8103)
                    br.ReadByte();
                else if (twoBytes == 0x8203)
                    br.ReadInt16();
                else
                    return "";

                // This is the unused-bits count at the start of the BIT STRING. It must be zero.
                if (br.ReadByte() != 0x00) return "";

                twoBytes = br.ReadUInt16();
                if (twoBytes == 0x8130)
                    br.ReadByte();
                else if (twoBytes == 0x8230)
                    br.ReadInt16();
                else
                    return "";

                twoBytes = br.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                if (twoBytes == 0x8102)
                    highbyte = br.ReadByte();	// advance 1 byte                                       
                else if (twoBytes == 0x8202)
                {
                    lowbyte = br.ReadByte();	// advance 1 byte
                    highbyte = br.ReadByte();	// advance 1 byte
                }
                else
                    return "";
                // The length bytes are big-endian, so they are put into little-endian order for
                // ToInt32. For example, 01 01 gives modsize 257.
                int modsize = BitConverter.ToInt32(new byte[] { highbyte, lowbyte, 0x00, 0x00 }, 0);

                // A leading zero keeps the INTEGER positive in DER. It is dropped here because
                // RSAParameters expects the unsigned magnitude, so 257 bytes become a 256-byte
                // modulus.
                if (br.PeekChar() == 0x00)
                {
                    br.ReadByte();
                    modsize--;
                }

                byte[] modulus = br.ReadBytes(modsize);

                if (br.ReadByte() != 0x02) return "";
                // The exponent length is assumed to fit in one short-form byte.
                int expbytes = br.ReadByte();
                byte[] exponent = br.ReadBytes(expbytes);

                // ---------  create RSACryptoServiceProvider instance  --------------
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    RSAParameters rsaKeyInfo = new RSAParameters()
                    {
                        Modulus = modulus,
                        Exponent = exponent
                    };

                    //import key parameters into RSA
                    rsa.ImportParameters(rsaKeyInfo);

                    //get and return the public key in xml format
                    return rsa.ToXmlString(false);
                }
            }
            finally
            {
                // Closing the reader on every path, including the early empty returns, also closes
                // the MemoryStream.
                br.Close();
            }
        }

        readonly static byte[] seqOidA = new byte[15] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
        readonly static byte[] seqOidB = new byte[15] { 0x30, 0x0A, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0A, 0x01, 0x01, 0x01, 0x05, 0x00 };

        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }
    }
}
