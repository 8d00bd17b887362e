using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Adds delete and compare operations to IBaseRegistry. Every call names its own hive and
    /// subkey, so no open key is passed between calls.
    /// </summary>
    public interface IRegistry : IBaseRegistry
    {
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
        void DeleteValue(RegistryHive hive, string subkey, string valueName);

        //
        // Parameters:
        //   hive:
        //     Registry hive.
        //
        //   subkey:
        //     Registry subkey.
        void DeleteKey(RegistryHive hive, string subkey);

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
        //     Registry value to compare against.
        bool DoesValueMatch(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, object value);
    }
}
