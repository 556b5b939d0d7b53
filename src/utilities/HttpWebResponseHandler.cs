/*
 * Converts an HttpWebResponse into a result of a caller-chosen type T.
 */
using appupdatercommon.CoreLanguage;

namespace appupdatercommon.utilities
{
    public delegate T HttpWebResponseHandler<out T>(System.Net.HttpWebResponse response);
}
