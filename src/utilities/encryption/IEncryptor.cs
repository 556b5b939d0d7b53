/*
 * Encrypts strings or byte blocks with a supplied key and reports its algorithm.
 */
using appupdatercommon.CoreLanguage;

namespace appupdatercommon.utilities.encryption
{
    public interface IEncryptor
    {
        EncryptionType Encryptor { get; }

        Tuple<string, string> EncryptString(string plainText, IEncryptionKeyProvider key);

        /// <summary>
        /// The IV is returned through iv and must be passed to IDecryptor.DecryptBlock.
        /// </summary>
        Tuple<byte[], string> EncryptBlock(byte[] input, IEncryptionKeyProvider key, out byte[] iv);
    }
}
