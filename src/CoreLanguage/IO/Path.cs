/*
 * Forwards to System.IO.Path.Combine to join two path parts.
 */
namespace appupdatercommon.CoreLanguage.IO
{
    public static class Path
    {
        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }
    }
}
