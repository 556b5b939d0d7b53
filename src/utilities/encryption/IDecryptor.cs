/*
 * Decrypts strings or byte blocks with a supplied key and reports its algorithm.
 */
using appupdatercommon.CoreLanguage;

namespace appupdatercommon.utilities.encryption
{
    public interface IDecryptor
    {
        EncryptionType Decryptor { get; }

        Tuple<string, string> DecryptString(string cipherText, IEncryptionKeyProvider key);

        /// <summary>
        /// The iv argument is the one returned by IEncryptor.EncryptBlock.
        /// </summary>
        Tuple<byte[], string> DecryptBlock(byte[] encryptedBytes, IEncryptionKeyProvider key, byte[] iv);

    }
}
