using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// A source of the product's settings
    /// </summary>
    public interface ISettingsSource
    {
        int? ReadIntSetting(string settingName);

        string ReadStringSetting(string settingName);

        bool? ReadBoolSetting(string settingName);

        DateTime? ReadDateTimeSetting(string settingName);

        bool ReadFlag(string settingName);

        void SaveIntSetting(string settingName, int value);

        void SaveStringSetting(string settingName, string value);

        void SaveBoolSetting(string settingName, bool value);

        void SaveDateTimeSetting(string settingName, DateTime value);

        void SaveFlagSetting(string settingName, bool value);
    }
}
