/*
 * Supplies the raw key bytes and the key size to encryptors and decryptors.
 */
namespace appupdatercommon.utilities.encryption
{
    public interface IEncryptionKeyProvider
    {
        byte[] Key { get; }

        int KeySize { get; }
    }
}
