/*
 * Abstracts opening a named resource as a StreamReader for reading text.
 */
using System.IO;

namespace appupdatercommon.utilities
{
    public interface IStreamReaderProvider
    {
        StreamReader OpenStream(string resourceName);
    }
}
