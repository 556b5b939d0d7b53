using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace appupdatercommon.utilities.encryption
{
    /// <summary>
    /// Despite the name, this is AES with a 128-bit block and a 256-bit key in CFB mode with 8-bit
    /// feedback. Packets are base-64 of: type byte, 16-byte IV, 20-byte SHA-1 of the ciphertext,
    /// then the ciphertext.
    /// </summary>
    public class Rijndael256 : IEncryptor, IDecryptor
    {
        // AES-256 has an IV of 128-bits
        // SHA-1 has a length of 160 bits (20 bytes)
        private const int IvLength = 128 / 8;
        /// <summary>
        /// The header is 1 + 16 + 20 = 37 bytes, so the ciphertext starts at offset 37.
        /// </summary>
        private const int HashLength = 160 / 8;

        public EncryptionType Encryptor
        {
            get { return EncryptionType.Rijndael256; }
        }

        public CoreLanguage.Tuple<string, string> EncryptString(string plainText, IEncryptionKeyProvider key)
        {
            // Errors come back as (null, message) rather than as exceptions; on success Item2 is
            // null.
            if (string.IsNullOrEmpty(plainText))
            {
                return new CoreLanguage.Tuple<string, string>(null, "Cannot encrypt an empty string!");
            }

            if (key.KeySize != 256)
            {
                return new CoreLanguage.Tuple<string, string>(null, "The key used for this algorithm must be 256-bits");
            }

            // Convert string to bytes
            byte[] unencryptedBytes = Encoding.UTF8.GetBytes(plainText);

            // Encrypt the block
            byte[] initializationVector;
            // EncryptBlock makes a fresh random IV on each call, so the same text encrypts
            // differently each time; the IV travels in the packet.
            CoreLanguage.Tuple<byte[], string> result = EncryptBlock(unencryptedBytes, key, out initializationVector);

            // If result was null, check if the error message was populated
            if (result.Item1 == null)
            {
                return new CoreLanguage.Tuple<string, string>(null, result.Item2);
            }

            // Get the encrypted block
            byte[] encryptedBytes = result.Item1;

            // Calculate the SHA-1 hash of the encrypted bytes
            using SHA1 sha = SHA1.Create();
            byte[] encryptedBytesHash = sha.ComputeHash(encryptedBytes);

            // Output is as follows:
            //   1-byte:  Indicates the encryption type (as one byte)
            //   128-bits: The IV used for encryption
            //   20 bytes: SHA-1 hash of the encrypted bytes (for validation)
            //   variable:  Encrypted string bytes

            byte[] outputBytes;

            using (MemoryStream ms = new MemoryStream(encryptedBytes.Length + IvLength + 1))
            {
                // The type byte written first is the value DecryptString compares against before
                // reading anything else.
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // 1-byte:  Indicates the encryption type (as one byte)
                    writer.Write((byte)Encryptor);
                    // 128-bits: The IV used for encryption
                    writer.Write(initializationVector);
                    // 20 bytes: SHA-1 hash of the encrypted bytes (for validation)
                    writer.Write(encryptedBytesHash);
                    // variable:  Encrypted string bytes
                    writer.Write(encryptedBytes);
                }

                outputBytes = ms.ToArray();
            }

            // Convert binary array to base-64 string
            string base64Data = Convert.ToBase64String(outputBytes);

            // Return data path to caller
            return new CoreLanguage.Tuple<string, string>(base64Data, null);
        }

        public CoreLanguage.Tuple<byte[], string> EncryptBlock(byte[] input, IEncryptionKeyProvider key, out byte[] iv)
        {
            if (input == null || input.Length < 1)
            {
                iv = null;
                return new CoreLanguage.Tuple<byte[], string>(null, "Cannot encrypt an empty block!");
            }

            if (key.KeySize != 256)
            {
                iv = null;
                return new CoreLanguage.Tuple<byte[], string>(null, "The key used for this algorithm must be 256-bits");
            }

            CoreLanguage.Tuple<byte[], string> result;
            using AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            // These settings must match DecryptBlock exactly; changing any of them makes existing
            // packets undecryptable.
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CFB;
            aes.FeedbackSize = 8;
            aes.Padding = PaddingMode.PKCS7;
            aes.GenerateIV();
            iv = aes.IV;

            try
            {
                using (ICryptoTransform aesEncryptor = aes.CreateEncryptor(key.Key, iv))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream xs = new CryptoStream(ms, aesEncryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the CryptoStream writes the final block, so ms.ToArray
                            // must come after it or the tail is lost.
                            xs.Write(input, 0, input.Length);
                        }

                        result = new CoreLanguage.Tuple<byte[], string>(ms.ToArray(), null);
                    }
                }
            }
            catch (Exception encryptEx)
            {
                result = new CoreLanguage.Tuple<byte[], string>(null, "Error encountered when encrypting: " + encryptEx.Message);
            }

            return result;
        }

        public EncryptionType Decryptor
        {
            get { return EncryptionType.Rijndael256; }
        }

        public CoreLanguage.Tuple<string, string> DecryptString(string cipherText, IEncryptionKeyProvider key)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return new CoreLanguage.Tuple<string, string>(null, "Cannot decrypt an empty string!");
            }

            if (key.KeySize != 256)
            {
                return new CoreLanguage.Tuple<string, string>(null, "The key used for this algorithm must be 256-bits");
            }

            // Convert from base 64 to binary array
            byte[] encryptedBytes;

            try
            {
                encryptedBytes = Convert.FromBase64String(cipherText);
            }
            catch (FormatException)
            {
                return new CoreLanguage.Tuple<string, string>(null, "The encrypted data received was in an invalid format!");
            }

            // Check byte length to ensure it is at least
            // 1-byte: Encryption indicator
            // 16-bytes: Initialization Vector
            // 20-bytes:  SHA-1 Hash of encrypted string data for validation
            if (encryptedBytes.Length < 38)
            {
                // 38 is the 37 header bytes plus at least one ciphertext byte; a 37-byte packet
                // would leave an empty cipher array.
                return new CoreLanguage.Tuple<string, string>(null, "The encrypted data packet is not large enough to be a valid packet");
            }

            // Make sure the data is expected format
            if (encryptedBytes[0] != (byte)Decryptor)
            {
                return new CoreLanguage.Tuple<string, string>(null, "The specified string was not encrypted using Rijndael256");
            }

            // Initialization vector
            byte[] initializationVector = new byte[IvLength];
            // Packet hash
            byte[] packetHash = new byte[HashLength];
            // Encrypted bytes
            byte[] cipherBytes = new byte[encryptedBytes.Length - IvLength - HashLength - 1];

            // Offsets follow the header layout: IV at 1, hash at 1 + 16 = 17, ciphertext at 17 +
            // 20 = 37.
            Array.Copy(encryptedBytes, 1, initializationVector, 0, IvLength);
            Array.Copy(encryptedBytes, 17, packetHash, 0, HashLength);
            Array.Copy(encryptedBytes, 37, cipherBytes, 0, cipherBytes.Length);

            // Verify encrypted bytes hash
            using SHA1 sha = SHA1.Create();
            // The hash covers only the ciphertext bytes, not the type byte or the IV.
            byte[] hash = sha.ComputeHash(cipherBytes);

            for (int i = 0; i < HashLength; i++)
            {
                if (packetHash[i] != hash[i])
                {
                    return new CoreLanguage.Tuple<string, string>(null, "The SHA-1 hash of the block does not match what the encryptor calculated.  The encrypted block is corrupt!");
                }
            }

            // Decrypt the block
            CoreLanguage.Tuple<byte[], string> result = DecryptBlock(cipherBytes, key, initializationVector);

            // If result was null, check if the error message was populated
            if (result.Item1 != null)
            {
                // Get the decrypted block as a string
                return new CoreLanguage.Tuple<string, string>(Encoding.UTF8.GetString(result.Item1), null);
            }
            else
            {
                return new CoreLanguage.Tuple<string, string>(null, result.Item2);
            }
        }

        public CoreLanguage.Tuple<byte[], string> DecryptBlock(byte[] encryptedBytes, IEncryptionKeyProvider key, byte[] iv)
        {
            if (encryptedBytes == null || encryptedBytes.Length < 1)
            {
                return new CoreLanguage.Tuple<byte[], string>(null, "Cannot decrypt an empty block!");
            }

            if (key.KeySize != 256)
            {
                return new CoreLanguage.Tuple<byte[], string>(null, "The key used for this algorithm must be 256-bits");
            }

            using AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CFB;
            aes.FeedbackSize = 8;
            aes.Padding = PaddingMode.PKCS7;


            try
            {
                using (ICryptoTransform aesDecryptor = aes.CreateDecryptor(key.Key, iv))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, aesDecryptor, CryptoStreamMode.Write))
                        {
                            // Disposing cs processes the final block and strips padding; a padding
                            // mismatch there surfaces as an exception caught below.
                            cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                        }

                        return new CoreLanguage.Tuple<byte[], string>(ms.ToArray(), null);
                    }
                }
            }
            catch (Exception ex)
            {
                return new CoreLanguage.Tuple<byte[], string>(null, "Error encountered when decrypting: " + ex.Message);
            }
        }
    }
}
