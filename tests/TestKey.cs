using System.Security.Cryptography;
using appupdatercommon.utilities.encryption;

namespace appupdatercommon.tests
{
    /// <summary>
    /// A caller's key provider: fresh random key bytes, with the size it reports.
    /// </summary>
    public class TestKey : IEncryptionKeyProvider
    {
        public TestKey(int keySize = 256)
        {
            KeySize = keySize;
            Key = new byte[keySize / 8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(Key);
            }
        }

        public byte[] Key { get; private set; }

        public int KeySize { get; private set; }
    }
}
