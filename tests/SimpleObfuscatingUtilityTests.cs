/*
 * Checks that Decode reverses the encoding Encode builds and strips the trailing marker. Decode
 * returns null when the marker is missing or the input is null or empty.
 */
using System;
using System.Linq;
using System.Text;
using appupdatercommon.utilities;
using Xunit;

namespace appupdatercommon.tests
{
    public class SimpleObfuscatingUtilityTests
    {
        private static string Encode(string text)
        {
            // Each UTF-8 byte is XORed with the same fixed byte, and the result is base64-encoded.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text).Select(b => (byte)(b ^ 0xDB)).ToArray());
        }

        [Fact]
        public void DecodeReversesTheEncoding()
        {
            Assert.Equal("proxy password", SimpleObfuscatingUtility.Decode(Encode("proxy password:`au:")));
        }

        [Fact]
        public void DecodeGivesNullWithoutTheSuffixOrInput()
        {
            Assert.Null(SimpleObfuscatingUtility.Decode(Encode("proxy password")));
            Assert.Null(SimpleObfuscatingUtility.Decode(null));
            Assert.Null(SimpleObfuscatingUtility.Decode(""));
        }
    }
}
