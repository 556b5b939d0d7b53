/*
 * Abstracts getting the current UI culture so callers can substitute a source.
 */
using System.Globalization;

namespace appupdatercommon.utilities
{
    public interface ICultureInfoProvider
    {
        CultureInfo GetCurrentUICulture();
    }
}
