/*
 * Runs a round trip through Rijndael256 with a freshly generated key and prints the base64 cipher
 * text and the decrypted text. It then records an update attempt through
 * BundleApplicationRepairToolManager and prints the most recent attempt that
 * UpdateMetadataFileHelper reads back. One key provider instance goes to both the encrypt and
 * decrypt calls, so both use the same bytes.
 */
using System;
using System.Security.Cryptography;
using appupdatercommon.utilities.BundleApplicationRepairTool;
using appupdatercommon.utilities.encryption;

namespace appupdatercommon.example
{
    /// <summary>
    /// Encrypts the command line's text and decrypts it back, then records an update attempt.
    /// </summary>
    public static class Program
    {
        private class RandomKey : IEncryptionKeyProvider
        {
            /// <summary>
            /// 32 random bytes fill the 256 bits that KeySize reports, and Rijndael256 rejects any
            /// other reported size.
            /// </summary>
            public byte[] Key { get; } = new byte[32];

            public int KeySize
            {
                get { return 256; }
            }

            public RandomKey()
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(Key);
                }
            }
        }

        public static void Main(string[] args)
        {
            var rijndael = new Rijndael256();
            var key = new RandomKey();

            var encrypted = rijndael.EncryptString(string.Join(" ", args), key);
            Console.WriteLine("cipher text: " + encrypted.Item1);
            Console.WriteLine("decrypted:   " + rijndael.DecryptString(encrypted.Item1, key).Item1);

            new BundleApplicationRepairToolManager().WriteMetadata(true);
            UpdateAttemptElement attempt = UpdateMetadataFileHelper.GetMostRecentUpdateAttempt();
            // GetMostRecentUpdateAttempt can give null, and the ?. operators then print blanks
            // instead of throwing.
            Console.WriteLine("last update attempt: visible " + attempt?.Visible + ", utc " + attempt?.UtcTimestamp);
        }
    }
}
