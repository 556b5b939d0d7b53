using System;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// A registry reader object reads values from an existing key.
    /// </summary>
    public class RegistryReader : Registry, IDisposable
    {
        /// <summary>
        /// Opens an existing registry key read-only.
        /// </summary>
        /// <returns>A RegistryReader, or null if the key is missing or cannot be opened</returns>
        public static RegistryReader Open(Hive hive, string key)
        {
            try
            {
                key = CleanupKey(key);

                if (RegistryProvider != null)
                    return new RegistryReader(RegistryProvider, hive, key);

                Microsoft.Win32.RegistryKey registryKey = GetHiveKey(hive).OpenSubKey(key, false);

                return registryKey == null ? null : new RegistryReader(new RegistryProvider(registryKey), hive, key);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private RegistryReader(IRegistryProvider provider, Hive hive, string keyPath)
        {
            _provider = provider;

            _hive = hive;

            _keyPath = keyPath;
        }

        /// <summary>
        /// Reads a value, or gives defaultValue when it is missing or not a T.
        /// </summary>
        public T Read<T>(string name, T defaultValue)
        {
            return _provider.GetValue(name, defaultValue);
        }

        public void Dispose()
        {
            if (_provider != null)
                _provider.Close();
        }
    }
}
