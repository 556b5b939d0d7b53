/*
 * Tests Rijndael256's string round trip and its error results. Item1 holds the result and Item2
 * the error text, which is null on success. xUnit builds a new instance for each test, so every
 * test uses a fresh random 256-bit key.
 */
using System;
using appupdatercommon.utilities.encryption;
using Xunit;

namespace appupdatercommon.tests
{
    public class Rijndael256Tests
    {
        private readonly Rijndael256 rijndael = new Rijndael256();
        private readonly TestKey key = new TestKey();

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            var encrypted = rijndael.EncryptString("update ready", key);
            Assert.Null(encrypted.Item2);

            var decrypted = rijndael.DecryptString(encrypted.Item1, key);
            Assert.Null(decrypted.Item2);
            Assert.Equal("update ready", decrypted.Item1);
        }

        [Fact]
        public void EncryptRejectsEmptyTextAndAKeyThatIsNot256Bits()
        {
            var empty = rijndael.EncryptString("", key);
            Assert.Null(empty.Item1);
            Assert.Equal("Cannot encrypt an empty string!", empty.Item2);

            // TestKey(128) reports a 128-bit size, which the size check rejects, so no cipher text
            // is produced.
            var shortKey = rijndael.EncryptString("update ready", new TestKey(128));
            Assert.Null(shortKey.Item1);
            Assert.Equal("The key used for this algorithm must be 256-bits", shortKey.Item2);
        }

        [Fact]
        public void DecryptRejectsAChangedPacketAndTextThatIsNotBase64()
        {
            byte[] packet = Convert.FromBase64String(rijndael.EncryptString("update ready", key).Item1);
            // Flipping every bit of the last byte keeps the packet's length, and the hash
            // comparison named in the error catches the change.
            packet[packet.Length - 1] ^= 0xFF;

            var changed = rijndael.DecryptString(Convert.ToBase64String(packet), key);
            Assert.Null(changed.Item1);
            Assert.Contains("SHA-1 hash of the block does not match", changed.Item2);

            var notBase64 = rijndael.DecryptString("not base64!", key);
            Assert.Null(notBase64.Item1);
            Assert.Equal("The encrypted data received was in an invalid format!", notBase64.Item2);
        }
    }
}
