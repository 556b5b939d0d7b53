/*
 * Identifies encryption algorithms, with each value fitting in one byte.
 */
namespace appupdatercommon.utilities.encryption
{
    public enum EncryptionType : byte
    {
        Null = 0,
        Rijndael128 = 1,
        Rijndael256 = 2,
        Unknown = 255
    }
}
