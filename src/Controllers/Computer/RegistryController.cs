/*
 * Implements IRegistry over Microsoft.Win32. Reads go through GetRegistryKey, which uses the
 * 64-bit view unless force32Bit is set; all writes and deletions open the 64-bit base key through
 * OpenBaseKey. The typed getters return null when the key is missing or the value is stored as
 * another type. Keys returned by GetRegistryKey belong to the caller, who must dispose them; the
 * overloads that take a hive and subkey dispose their own keys.
 */
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System.Collections;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Access to the registry, in its 64-bit view unless the 32-bit view is asked for.
    /// </summary>
    public class RegistryController : IRegistry
    {
        /// <summary>
        /// Disposing the base key leaves the returned subkey usable on its own; the result is null
        /// when the path does not exist.
        /// </summary>
        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, force32Bit ? RegistryView.Registry32 : RegistryView.Registry64))
            {
                return baseKey.OpenSubKey(key, writeAccess);
            }
        }

        /// <summary>
        /// Same as GetRegistryKey with its defaults: 64-bit view, read-only.
        /// </summary>
        public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            return GetRegistryKey(hive, subkey);
        }

        /// <summary>
        /// The as int? cast gives null for a missing value and for any value not stored as a DWORD,
        /// e.g. a REG_SZ "5" or a QWORD, which comes back as long.
        /// </summary>
        public int? GetIntValue(RegistryKey key, string valueName)
        {
            return key?.GetValue(valueName) as int?;
        }

        public int? GetIntValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey key = GetRegistryKey(hive, subkey))
            {
                return GetIntValue(key, valueName);
            }
        }

        /// <summary>
        /// REG_EXPAND_SZ values also come back as strings, with environment variables expanded by
        /// GetValue's default behaviour.
        /// </summary>
        public string GetStringValue(RegistryKey key, string valueName)
        {
            return key?.GetValue(valueName) as string;
        }

        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey key = GetRegistryKey(hive, subkey))
            {
                return GetStringValue(key, valueName);
            }
        }

        /// <summary>
        /// Only REG_MULTI_SZ values come back as string[]; any other type gives null.
        /// </summary>
        public string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            return key?.GetValue(valueName) as string[];
        }

        public RegistryKey OpenBaseKey(RegistryHive hive)
        {
            return RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        }

        /// <summary>
        /// CreateSubKey opens the key for writing, creating it and any missing parents, and any
        /// existing value of that name is overwritten.
        /// </summary>
        public void SetValue(RegistryHive hive, string key, string name, RegistryValueKind valueKind, object value)
        {
            using (RegistryKey baseKey = OpenBaseKey(hive))
            using (RegistryKey registryKey = baseKey.CreateSubKey(key))
            {
                registryKey.SetValue(name, value, valueKind);
            }
        }

        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.String, valueData);
        }

        public void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.DWord, valueData);
        }

        public bool DoesKeyExist(RegistryHive hive, string key)
        {
            using (RegistryKey registryKey = GetRegistryKey(hive, key))
            {
                return registryKey != null;
            }
        }

        /// <summary>
        /// value is set to whatever is stored even when its kind differs and false is returned;
        /// &amp;&amp; keeps GetValueKind from running on a missing key or value.
        /// </summary>
        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object value)
        {
            using (RegistryKey key = GetRegistryKey(hive, subkey))
            {
                value = key?.GetValue(valueName);
                return value != null && key.GetValueKind(valueName) == valueKind;
            }
        }

        public void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
        {
            using (RegistryKey baseKey = OpenBaseKey(hive))
            {
                // The key only has to exist, so the handle CreateSubKey returns is disposed at
                // once.
                baseKey.CreateSubKey(registrySubKey)?.Dispose();
            }
        }

        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey key = GetRegistryKey(hive, subkey, false, true))
            {
                // The key is opened for writing, and false for throwOnMissingValue makes a missing
                // key or value a no-op.
                key?.DeleteValue(valueName, false);
            }
        }

        public void DeleteKey(RegistryHive hive, string subkey)
        {
            using (RegistryKey baseKey = OpenBaseKey(hive))
            {
                // Deletes the subkey with everything below it; false means a missing subkey is
                // ignored.
                baseKey.DeleteSubKeyTree(subkey, false);
            }
        }

        public bool DoesValueMatch(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, object value)
        {
            // StructuralEqualityComparer compares arrays item by item, so a stored multi-string
            // matches an equal new string[]; other values fall back to Equals, so the boxed types
            // must agree (int 5 does not match long 5).
            return DoesValueExist(hive, subkey, valueName, valueKind, out object existingValue)
                && StructuralComparisons.StructuralEqualityComparer.Equals(existingValue, value);
        }
    }
}
