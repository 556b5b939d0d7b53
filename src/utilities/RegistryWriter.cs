using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// A registry writer object allows for registry modification.
    /// You can also create a RegistryReader inside it via OpenReaderHere.
    /// </summary>
    public class RegistryWriter : Registry, IDisposable
    {
        /// <summary>
        /// Opens a registry key at the given path in the given registry.
        /// </summary>
        /// <param name="hive">Select the machine root to get this key from</param>
        /// <param name="key">Path to the key to be returned</param>
        /// <returns>A RegistryWriter object if the key has been found</returns>
        public static RegistryWriter Open(Hive hive, string key)
        {
            // Any failure while opening or creating the key gives null instead of an exception, so
            // callers must check the result for null.
            try
            {
                key = CleanupKey(key);

                // When a provider is set, it is used directly and the registry is never touched
                // here. Its CreatedKey flag is passed through as given.
                if (RegistryProvider != null)
                    return new RegistryWriter(RegistryProvider, hive, key, RegistryProvider.CreatedKey);

                bool createdKey = false;

                Microsoft.Win32.RegistryKey hiveKey = GetHiveKey(hive);

                // The key is opened writable. A missing key is then created, so Open never returns
                // a writer on a key that is absent.
                Microsoft.Win32.RegistryKey registryKey = hiveKey.OpenSubKey(key, true);

                if (registryKey == null)
                {
                    registryKey = hiveKey.CreateSubKey(key);
                    createdKey = true;
                }

                // createdKey lets the caller tell a new key from an existing one, for example to
                // decide whether to remove it again later.
                return registryKey == null ? null : new RegistryWriter(new RegistryProvider(registryKey, createdKey), hive, key, createdKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// If the current registry key has been deleted by us.
        /// </summary>
        public bool HasDeletedSelf { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryWriter"/> class.
        /// </summary>
        /// <param name="provider">Registry provider.</param>
        /// <param name="hive">The hive to open</param>
        /// <param name="keyPath">Path of the key to be opened.</param>
        private RegistryWriter(IRegistryProvider provider, Hive hive, string keyPath, bool createdKey)
        {
            _provider = provider;

            _hive = hive;

            _keyPath = keyPath;

            KeyCreated = createdKey;
        }

        public bool KeyCreated { get; private set; }

        /// <summary>
        /// Deletes a subkey by name.
        /// </summary>
        /// <param name="subkey">A subkey to be deleted under the currently opened key.</param>
        public void DeleteKey(string subkey)
        {
            // Once the key itself is deleted, every delete and write is skipped instead of
            // touching a handle that no longer exists.
            if (HasDeletedSelf) return;

            IEnumerable<string> subkeys = _provider.GetSubKeyNames();

            // The name must match an existing subkey, ignoring case, before the delete is tried.
            // An unknown name is a silent no-op.
            if (!CaseInsensitiveMatch(subkeys, subkey)) return;

            _provider.DeleteSubKeyTree(subkey);
        }

        /// <summary>
        /// Deletes a value by name.
        /// </summary>
        /// <param name="value">A value to be deleted under the currently opened key.</param>
        public void DeleteValue(string value)
        {
            if (HasDeletedSelf) return;

            IEnumerable<string> values = _provider.GetValueNames();

            // As with subkeys, a value that is not present is skipped, so the provider only
            // deletes names that were listed.
            if (!CaseInsensitiveMatch(values, value)) return;

            _provider.DeleteValue(value);
        }

        /// <summary>
        /// Actually deletes the currently opened key.
        /// </summary>
        public void DeleteSelf()
        {
            if (HasDeletedSelf) return;

            // The key is deleted through its hive and the stored path, because a key cannot delete
            // itself through its own open handle.
            Microsoft.Win32.RegistryKey hiveKey = GetHiveKey(_hive);

            if (hiveKey == null) return;

            _provider.DeleteSelf(hiveKey, _keyPath);

            // The flag is set even if the provider swallowed an IOException, so later calls assume
            // the key is gone.
            HasDeletedSelf = true;
        }

        /// <summary>
        /// Writes a value to the currently opened key.
        /// </summary>
        /// <param name="name">Value name</param>
        /// <param name="value">Value.</param>
        /// <param name="kind">Registry value kind</param>
        /// <returns>Returns <c>true</c> if the write was successful</returns>
        public bool Write(string name, object value, RegistryValueKind? kind = null)
        {
            if (HasDeletedSelf) return false;

            try
            {
                // Without a kind, the registry picks the value type from the runtime type of the
                // value.
                if (kind != null)
                    _provider.SetValue(name, value, kind.Value);
                else
                    _provider.SetValue(name, value, null);

                return true;
            }
            catch (Exception)
            {
                // Only exceptions that escape the provider reach here. IOExceptions are already
                // swallowed there, so true does not prove the value was stored.
                return false;
            }
        }

        /// <summary>
        /// Open a RegistryReader AT THIS KEY to then read from it
        /// </summary>
        /// <param name="subKey">Optional subkey to read from - will fail if subkey doesn't exist</param>
        /// <returns></returns>
        public RegistryReader OpenReaderHere(string subKey = null)
        {
            if (string.IsNullOrEmpty(subKey))
                return RegistryReader.Open(_hive, _keyPath);

            // The subkey is joined to the current path with exactly one backslash. For example,
            // "Sub" under "A\B" becomes "A\B\Sub".
            subKey = CleanupKey(subKey);
            if (!subKey.StartsWith("\\"))
                subKey = "\\" + subKey;

            return RegistryReader.Open(_hive, _keyPath + subKey);
        }

        /// <summary>
        /// Closes the key being written.
        /// </summary>
        public void Dispose()
        {
            // Only the provider's handle is closed. HasDeletedSelf is left unchanged.
            if (_provider != null)
                _provider.Close();
        }
    }

    /// <summary>
    /// A provider to safely access registry keys and automatically catch I/O errors that might occur.
    /// </summary>
    class RegistryProvider : IRegistryProvider
    {
        readonly Microsoft.Win32.RegistryKey _key;

        public bool CreatedKey { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryProvider"/> class.
        /// </summary>
        /// <param name="key">.NET registry key.</param>
        public RegistryProvider(Microsoft.Win32.RegistryKey key, bool createdKey = false)
        {
            _key = key;
            CreatedKey = createdKey;
        }

        public IEnumerable<string> GetSubKeyNames()
        {
            try
            {
                // The names are copied into a list so the result does not depend on the key
                // staying open. On an IOException an empty list is returned, which makes the
                // delete methods skip the call.
                return _key.GetSubKeyNames().ToList();
            }
            catch (IOException)
            {
                return new List<string>();
            }
        }

        public IEnumerable<string> GetValueNames()
        {
            try
            {
                return _key.GetValueNames().ToList();
            }
            catch (IOException)
            {
                return new List<string>();
            }
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            try
            {
                // If the stored value cannot be cast to T, the default is returned instead of
                // throwing.
                return (T)_key.GetValue(name, defaultValue);
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (IOException)
            {
                return defaultValue;
            }
        }

        public void DeleteSelf(Microsoft.Win32.RegistryKey hiveKey, string key)
        {
            try
            {
                hiveKey.DeleteSubKeyTree(key);
            }
            catch (IOException)
            {
            }
        }

        public void DeleteSubKeyTree(string key)
        {
            try
            {
                _key.DeleteSubKeyTree(key);
            }
            catch (IOException)
            {
            }
        }

        public void DeleteValue(string valueName)
        {
            try
            {
                _key.DeleteValue(valueName);
            }
            catch (IOException)
            {
            }
        }

        public void SetValue(string name, object value, RegistryValueKind? kind)
        {
            try
            {
                if (kind == null)
                    _key.SetValue(name, value);
                else
                    _key.SetValue(name, value, kind.Value);
            }
            catch (IOException)
            {
            }
        }

        public void Close()
        {
            try
            {
                _key.Close();
            }
            catch (IOException)
            {
            }
        }
    }
}
