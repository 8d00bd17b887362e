using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface IBaseRegistry
    {
        //     Gets a read-only or writable System.Microsoft.Win32.RegistryKey object representing a requested subkey.
        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   key:
        //     Registry key.
        //
        //   writeAccess:
        //     true to indicate you require write access to the key; otherwise, false.
        RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Subkey to open.
        RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey);

        //
        // Parameters:
        //   key:
        //     Registry key.
        //
        //   valueName:
        //     Registry value name.
        int? GetIntValue(RegistryKey key, string valueName);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Registry subkey.
        //
        //   valueName:
        //     Registry value name.
        int? GetIntValue(RegistryHive hive, string subkey, string valueName);

        //
        // Parameters:
        //   key:
        //     Registry key.
        //
        //   valueName:
        //     Registry value name.
        string GetStringValue(RegistryKey key, string valueName);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Registry subkey.
        //
        //   valueName:
        //     Registry value name.
        string GetStringValue(RegistryHive hive, string subkey, string valueName);

        /// <summary>
        /// Returns a multi sz value's data
        /// </summary>
        /// <param name="key">key that's open with read permissions</param>
        /// <param name="valueName">value name that must be in the key</param>
        /// <returns>returns a string[] containing the multi sz value or null</returns>
        string[] GetMultiStringValue(RegistryKey key, string valueName);

        //
        // Parameters:
        //   hive:
        //     The System.Microsoft.Win32.RegistryHive to open.
        //
        // Returns:
        //     The requested System.Microsoft.Win32.RegistryKey.
        RegistryKey OpenBaseKey(RegistryHive hive);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   key:
        //     Registry key.
        //
        //   name:
        //     Value name.
        //
        //   valueKind:
        //     Registry value kind.
        //
        //   value:
        //     Registry value.
        void SetValue(RegistryHive hive, string key, string name, RegistryValueKind valueKind, object value);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Registry subkey.
        //
        //   valueName:
        //     Registry value name.
        //
        //   valueData:
        //     Registry value.
        void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Registry subkey.
        //
        //   valueName:
        //     Registry value name.
        //
        //   valueData:
        //     Registry value.
        void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   key:
        //     Registry key.
        bool DoesKeyExist(RegistryHive hive, string key);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Registry subkey.
        //
        //   valueName:
        //     Registry value name.
        //
        //   valueKind:
        //     Registry value kind.
        //
        //   value:
        //     Registry value.
        bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object value);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   registrySubKey:
        //     Registry subkey.
        void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey);
    }

}
