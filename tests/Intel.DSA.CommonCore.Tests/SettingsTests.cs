/*
 * Tests the settings stack. SettingsSourceController writes and reads named values in the settings
 * registry key, SettingsReadController turns them into typed settings, defaults and DSA folders,
 * and TelemetrySettingsReadController reads the same key through its own RegistryController. Each
 * test saves values through the source, builds a reader and asserts what it returns, including how
 * bad or missing stored values fall back. Both readers honour a stored source environment only
 * while the DataEnvironment flag is set.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CommonCoreTests
{
    public class SettingsTests : TestEnvironment
    {
        private readonly SettingsSourceController _source = new SettingsSourceController();

        [Fact]
        public void SettingsSource_SavesAndReadsEachKind()
        {
            var when = new DateTime(2026, 12, 10, 8, 30, 15);
            _source.SaveIntSetting("TestInt", 42);
            _source.SaveStringSetting("TestString", "value");
            _source.SaveBoolSetting("TestBool", true);
            _source.SaveDateTimeSetting("TestDate", when);
            _source.SaveFlagSetting("TestFlag", true);

            Assert.Equal(42, _source.ReadIntSetting("TestInt"));
            Assert.Equal("value", _source.ReadStringSetting("TestString"));
            Assert.True(_source.ReadBoolSetting("TestBool"));
            Assert.Equal(when, _source.ReadDateTimeSetting("TestDate"));
            Assert.True(_source.ReadFlag("TestFlag"));
            // A name that was never saved reads as null, not as a default value.
            Assert.Null(_source.ReadIntSetting("TestMissing"));

            // Saving a flag as false removes it. It reads false, and no string value of that name
            // is left in the settings key.
            _source.SaveFlagSetting("TestFlag", false);
            Assert.False(_source.ReadFlag("TestFlag"));
            Assert.Null(Global.Registry.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, "TestFlag"));
        }

        [Fact]
        public void SettingsSource_ValueThatDoesNotParse_Throws()
        {
            _source.SaveStringSetting("TestBad", "not a number");

            // A stored string that does not parse makes each typed read throw
            // ArgumentOutOfRangeException rather than return null. Saving a null string throws
            // ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => _source.ReadIntSetting("TestBad"));
            Assert.Throws<ArgumentOutOfRangeException>(() => _source.ReadBoolSetting("TestBad"));
            Assert.Throws<ArgumentOutOfRangeException>(() => _source.ReadDateTimeSetting("TestBad"));
            Assert.Throws<ArgumentNullException>(() => _source.SaveStringSetting("TestNull", null));
        }

        [Fact]
        public void SettingsRead_ReadsTypedSettingsAndFolders()
        {
            // Each typed setting is saved under the reader's name constant. Enums are saved as
            // their int values, and the refresh ticks as a string.
            _source.SaveIntSetting(SettingsReadController.LANGUAGE_SETTING_NAME, (int)LanguageSetting.de);
            _source.SaveIntSetting(SettingsReadController.SYSTEM_DEFAULT_LANGUAGE, (int)UserLanguage.fr);
            _source.SaveBoolSetting(SettingsReadController.AUTO_DOWNLOAD_SETTING_NAME, true);
            _source.SaveBoolSetting(SettingsReadController.BETA_OPT_IN_SETTING_NAME, true);
            _source.SaveIntSetting(SettingsReadController.NOTIFICATION_FREQUENCY_SETTING_NAME, (int)NotificationFrequencyEnum.perWeek);
            _source.SaveIntSetting(SettingsReadController.RESULTS_REFRESH_COUNT_SETTING_NAME, 3);
            _source.SaveStringSetting(SettingsReadController.RESULTS_REFRESH_TICKS_SETTING_NAME, "12345");
            _source.SaveIntSetting(SettingsReadController.NUMBER_UPDATES_AVAILABLE_SETTING_NAME, 2);
            _source.SaveStringSetting(SettingsReadController.AVAILABLE_UPDATE_IDS_SETTING_NAME, "a,b");
            string customDownloads = NewFolder();
            _source.SaveStringSetting(SettingsReadController.DOWNLOADS_DIRECTORY_SETTING_NAME, customDownloads);
            var settings = new SettingsReadController();

            Assert.Equal(LanguageSetting.de, settings.GetLanguageSetting());
            Assert.Equal(UserLanguage.fr, settings.GetSystemDefaultLanguage());
            Assert.True(settings.GetAutoDownload());
            Assert.True(settings.GetBetaOptIn());
            Assert.Equal(NotificationFrequencyEnum.perWeek, settings.GetNotificationFrequency());
            Assert.Equal(3, settings.GetResultsRefreshCount());
            Assert.Equal(12345, settings.GetResultsRefreshTicks());
            Assert.Equal(2, settings.GetNumberUpdatesAvailable());
            Assert.Equal("a,b", settings.GetAvailableUpdateIds());
            // A custom downloads directory gets a Downloads subfolder added, and
            // IsCustomDownloadsDirectory reports that it is custom.
            Assert.Equal(Path.Combine(customDownloads, "Downloads"), settings.GetDownloadsDirectory());
            Assert.True(settings.IsCustomDownloadsDirectory());

            // By default the DSA folder sits under common application data.
            string defaultDsa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "DSA");
            Assert.Equal(defaultDsa, settings.GetDsaDirectory());

            // After the switch to the fallback folder, which is expected under Root's
            // windows\Temp, GetDsaDirectory returns it while GetDsaDirectoryNoFallback keeps the
            // default. Data, Logs and the folders under Logs all follow the fallback.
            string fallbackDsa = UseFallbackDsaDirectory();
            Assert.Equal(Path.Combine(Root, "windows", "Temp", "Intel", "DSA"), fallbackDsa);
            Assert.Equal(fallbackDsa, settings.GetDsaDirectory());
            Assert.Equal(defaultDsa, settings.GetDsaDirectoryNoFallback());
            Assert.Equal(Path.Combine(fallbackDsa, "Data"), settings.GetDsaDataDirectory());
            Assert.Equal(Path.Combine(fallbackDsa, "Logs"), settings.GetDsaLogDirectory());
            Assert.Equal(Path.Combine(fallbackDsa, "Logs", "Service"), settings.GetDsaServiceLogDirectory());
            Assert.Equal(Path.Combine(fallbackDsa, "Logs", "Local"), settings.GetDsaLocalLogDirectory());
            Assert.Equal(Path.Combine(fallbackDsa, "Logs", "Local", "Installs"), settings.GetDsaInstallsLogDirectory());

            // Once the downloads-fallback flag is set, downloads move to Downloads under the
            // fallback DSA folder, even though a custom directory is still saved.
            _source.SaveFlagSetting(SettingsReadController.DOWNLOADS_DIRECTORY_FALLBACK_SETTING_NAME, true);
            Assert.Equal(Path.Combine(fallbackDsa, "Downloads"), settings.GetDownloadsDirectory());
        }

        [Fact]
        public void SettingsRead_SourceEnvironmentNeedsDataEnvironmentFlag()
        {
            var settings = new SettingsReadController();
            _source.SaveIntSetting(SettingsReadController.SOURCE_ENVIRONMENT_SETTING_NAME, (int)SourceEnvironment.DEV);
            _source.SaveBoolSetting(SettingsReadController.OVERRIDE_INTEL_DETECTION_SETTING_NAME, true);

            // Without DataEnvironment, the stored DEV is ignored and PROD comes back, and the
            // detection override reads false although it was saved as true. Setting the flag makes
            // both take effect.
            Assert.False(settings.GetDataEnvironmentFlag());
            Assert.Equal(SourceEnvironment.PROD, settings.GetSourceEnvironment());
            Assert.False(settings.GetOverrideIntelDetection());

            _source.SaveFlagSetting(SettingsReadController.DATA_ENVIRONMENT_SETTING_NAME, true);
            Assert.Equal(SourceEnvironment.DEV, settings.GetSourceEnvironment());
            Assert.True(settings.GetOverrideIntelDetection());
        }

        [Fact]
        public void SettingsRead_InvalidStoredValuesFallBack()
        {
            _source.SaveFlagSetting(SettingsReadController.DATA_ENVIRONMENT_SETTING_NAME, true);
            _source.SaveIntSetting(SettingsReadController.SOURCE_ENVIRONMENT_SETTING_NAME, 99);
            _source.SaveIntSetting(SettingsReadController.LANGUAGE_SETTING_NAME, 99);
            _source.SaveIntSetting(SettingsReadController.NOTIFICATION_FREQUENCY_SETTING_NAME, 99);
            _source.SaveIntSetting(SettingsReadController.NUMBER_UPDATES_AVAILABLE_SETTING_NAME, -5);
            _source.SaveStringSetting(SettingsReadController.RESULTS_REFRESH_TICKS_SETTING_NAME, "soon");
            _source.SaveStringSetting(SettingsReadController.RESULTS_REFRESH_COUNT_SETTING_NAME, "many");
            _source.SaveStringSetting(SettingsReadController.AUTO_DOWNLOAD_SETTING_NAME, "maybe");
            var settings = new SettingsReadController();

            // Even with the flag set, an out-of-range 99 gives PROD.
            Assert.Equal(SourceEnvironment.PROD, settings.GetSourceEnvironment());
            // Each bad stored value falls back: language to undefined, which is reported invalid;
            // frequency to perDay; a negative update count to 0; unparsable ticks to
            // DateTime.MinValue ticks; an unparsable count to 0; and an unparsable bool to false.
            Assert.Equal(LanguageSetting.undefined, settings.GetLanguageSetting());
            Assert.False(settings.IsLanguageSettingValid());
            Assert.Equal(NotificationFrequencyEnum.perDay, settings.GetNotificationFrequency());
            Assert.Equal(0, settings.GetNumberUpdatesAvailable());
            Assert.Equal(DateTime.MinValue.Ticks, settings.GetResultsRefreshTicks());
            Assert.Equal(0, settings.GetResultsRefreshCount());
            Assert.False(settings.GetAutoDownload());
        }

        [Fact]
        public void SettingsRead_LogSettings_WritesThemToTheLogger()
        {
            _source.SaveBoolSetting(SettingsReadController.AUTO_DOWNLOAD_SETTING_NAME, true);
            _source.SaveIntSetting(SettingsReadController.LANGUAGE_SETTING_NAME, (int)LanguageSetting.ja);
            string folder = NewFolder();
            _source.SaveStringSetting(SettingsReadController.DOWNLOADS_DIRECTORY_SETTING_NAME, folder);
            var logging = new LoggingController(false);
            logging.Initialize(folder, "Settings.log", false, false);

            // LogSettings writes each setting as Name: value. An unsaved frequency shows its
            // perDay default, and no DataEnvironment: enabled line appears while that flag is
            // unset.
            new SettingsReadController().LogSettings(logging);
            logging.Dispose();

            string log = File.ReadAllText(Path.Combine(folder, "Settings.log"));
            Assert.Contains("LanguageSetting: ja", log);
            Assert.Contains("AutoDownload: True", log);
            Assert.Contains("NotificationFrequency: perDay", log);
            Assert.Contains("DownloadsDirectory: " + folder, log);
            Assert.DoesNotContain("DataEnvironment: enabled", log);
        }

        [Fact]
        public void TelemetrySettingsRead_SourceEnvironmentFromRegistry()
        {
            var registry = new RegistryController();
            // This reader gets its own RegistryController and reads the raw string values written
            // through it here.
            var settings = new TelemetrySettingsReadController(new NoLogging(), registry);
            registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, "SourceEnvironment", ((int)SourceEnvironment.INT).ToString());

            // Without DataEnvironment, the stored INT is ignored. The string True turns the flag
            // on, and INT is then honoured.
            Assert.Equal(SourceEnvironment.PROD, settings.GetSourceEnvironment());

            registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, "DataEnvironment", "True");
            Assert.True(settings.GetDataEnvironmentFlag());
            Assert.Equal(SourceEnvironment.INT, settings.GetSourceEnvironment());

            // With the flag on, a number outside the enum (42) and a name (int) both give PROD.
            foreach (string invalid in new[] { "42", "int" })
            {
                registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, "SourceEnvironment", invalid);
                Assert.Equal(SourceEnvironment.PROD, settings.GetSourceEnvironment());
            }
        }
    }
}
