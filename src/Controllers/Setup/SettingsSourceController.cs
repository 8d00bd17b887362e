using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Represents a source of settings -- the Windows registry
    /// </summary>
    public class SettingsSourceController : ISettingsSource
    {
        /// <summary>
        /// Reads an integer from the DSA settings
        /// </summary>
        public int? ReadIntSetting(string settingName)
        {
            string value = Global.Registry.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName);
            if (value == null)
            {
                return null;
            }
            if (int.TryParse(value, out int result))
            {
                return result;
            }
            throw new ArgumentOutOfRangeException("Failed to parse an int from " + value);
        }

        /// <summary>
        /// Reads a string from the DSA settings
        /// </summary>
        public string ReadStringSetting(string settingName)
        {
            return Global.Registry.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName);
        }

        /// <summary>
        /// Reads a Boolean from the DSA settings
        /// </summary>
        public bool? ReadBoolSetting(string settingName)
        {
            string value = Global.Registry.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName);
            if (value == null)
            {
                return null;
            }
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            throw new ArgumentOutOfRangeException("Failed to parse a bool from " + value);
        }

        /// <summary>
        /// Reads a DateTime from the DSA settings
        /// </summary>
        public DateTime? ReadDateTimeSetting(string settingName)
        {
            string value = Global.Registry.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName);
            if (value == null)
            {
                return null;
            }
            if (long.TryParse(value, out long result))
            {
                return new DateTime(result);
            }
            throw new ArgumentOutOfRangeException("Failed to parse a DateTime from " + value);
        }

        /// <summary>
        /// Reads a flag from the DSA settings
        /// Returns true if setting is present, false if not present.
        /// </summary>
        public bool ReadFlag(string settingName)
        {
            return Global.Registry.DoesValueExist(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName, Microsoft.Win32.RegistryValueKind.String, out object _);
        }

        /// <summary>
        /// Saves an integer to the DSA settings
        /// </summary>
        public void SaveIntSetting(string settingName, int value)
        {
            SetSettingValue(settingName, value.ToString());
        }

        /// <summary>
        /// Saves a string to the DSA settings
        /// </summary>
        public void SaveStringSetting(string settingName, string value)
        {
            SetSettingValue(settingName, value);
        }

        /// <summary>
        /// Saves an boolean to the DSA settings
        /// </summary>
        public void SaveBoolSetting(string settingName, bool value)
        {
            SetSettingValue(settingName, value.ToString());
        }

        /// <summary>
        /// Saves a DateTime to the DSA settings
        /// </summary>
        public void SaveDateTimeSetting(string settingName, DateTime value)
        {
            SetSettingValue(settingName, value.Ticks.ToString());
        }

        /// <summary>
        /// Saves a flag to the DSA settings
        /// </summary>
        /// <param name="settingName">String name of a flag</param>
        /// <param name="value">If true, sets flag. Flags with a value of false won't be saved.</param>
        public void SaveFlagSetting(string settingName, bool value)
        {
            if (value)
            {
                SetSettingValue(settingName, value.ToString());
            }
            else
            {
                Global.Registry.DeleteValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName);
            }
        }

        /// <summary>
        /// Saves the given setting to the registry
        /// </summary>
        private static void SetSettingValue(string settingName, string value)
        {
            if (settingName == null)
            {
                throw new ArgumentNullException("settingName");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            Global.Registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY);
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, settingName, value);
        }
    }
}
