/*
 * Hashes a byte array with SHA-512, creating and disposing a hasher on each call.
 */
using System.Security.Cryptography;

namespace appupdatercommon.utilities
{
    public static class ContentValidationUtility
    {
        public static byte[] ComputeSHA512Hash(byte[] data)
        {
            using (SHA512 sha = SHA512.Create())
            {
                return sha.ComputeHash(data);
            }
        }
    }
}
