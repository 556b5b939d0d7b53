using System;
using System.Collections.Generic;
using System.Linq;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// Common base of RegistryWriter and RegistryReader: the open key and the helpers both use.
    /// </summary>
    public abstract class Registry
    {
        protected IRegistryProvider _provider;

        protected Hive _hive;

        protected string _keyPath;

        /// <summary>
        /// When set, Open uses this provider in place of the registry.
        /// </summary>
        public static IRegistryProvider RegistryProvider { get; set; }

        protected static string CleanupKey(string key)
        {
            return key.Trim().Trim('\\').Trim();
        }

        protected static Microsoft.Win32.RegistryKey GetHiveKey(Hive hive)
        {
            return hive == Hive.LocalMachine ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
        }

        protected static bool CaseInsensitiveMatch(IEnumerable<string> names, string name)
        {
            return names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
