/*
 * Abstracts one open registry key: enumerating, reading, writing and deleting its subkeys and
 * values, then closing it.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace appupdatercommon.utilities
{
    public interface IRegistryProvider
    {
        bool CreatedKey { get; }

        IEnumerable<string> GetSubKeyNames();

        IEnumerable<string> GetValueNames();

        T GetValue<T>(string name, T defaultValue);

        /// <summary>
        /// Unlike the other members, this takes the hive and key path explicitly.
        /// </summary>
        void DeleteSelf(RegistryKey hiveKey, string key);

        void DeleteSubKeyTree(string key);

        void DeleteValue(string valueName);

        /// <summary>
        /// A null kind leaves the choice of registry value type to the implementation.
        /// </summary>
        void SetValue(string name, object value, RegistryValueKind? kind = null);

        void Close();
    }
}
