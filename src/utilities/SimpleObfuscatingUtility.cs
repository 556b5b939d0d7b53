/*
 * Reverses a reversible encoding: Base64 is decoded, each byte is XORed with a fixed key, the
 * bytes are read as UTF-8, and a fixed trailing marker is checked and removed.
 */
using System;
using System.Text;

namespace appupdatercommon.utilities
{
    public static class SimpleObfuscatingUtility
    {
        private const string SimpleObfuscatingEncodingSuffix = ":`au:";
        private const byte SimpleObfuscatingEncodingXor = 0xDB;

        /// <summary>Decodes a string encoded by SimpleObfuscatingEncode.</summary>
        /// <remarks>Null and empty strings give null, for use with optional values.</remarks>
        public static string Decode(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return null;

            // Invalid Base64 throws FormatException here; it is not caught.
            byte[] plainBytes = Convert.FromBase64String(encoded);
            for (int i = 0; i < plainBytes.Length; ++i)
                plainBytes[i] ^= SimpleObfuscatingEncodingXor;

            var decoded = new UTF8Encoding(false, false).GetString(plainBytes);
            // Text shorter than the marker yields null instead of making Substring throw.
            if (decoded.Length < SimpleObfuscatingEncodingSuffix.Length)
                return null;
            // A missing marker yields null.
            if (decoded.Substring(decoded.Length - SimpleObfuscatingEncodingSuffix.Length) != SimpleObfuscatingEncodingSuffix)
                return null;

            return decoded.Substring(0, decoded.Length - SimpleObfuscatingEncodingSuffix.Length);
        }
    }
}
