using appupdatercommon.utilities.encryption;
using Xunit;

namespace appupdatercommon.tests
{
    public class Rijndael256Tests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            var rijndael = new Rijndael256();
            var key = new TestKey();

            var encrypted = rijndael.EncryptString("update ready", key);
            Assert.Null(encrypted.Item2);

            var decrypted = rijndael.DecryptString(encrypted.Item1, key);
            Assert.Null(decrypted.Item2);
            Assert.Equal("update ready", decrypted.Item1);
        }
    }
}
