/*
 * Reads this application's registry settings through an ISettingsSource and turns each raw value
 * into a typed result with a fixed default. Missing values, out-of-range values and read
 * exceptions all end in that default, and invalid values and exceptions are logged. Developer-only
 * settings (source environment, detection override, disabling self-update) are honored only while
 * the DataEnvironment flag is present. Folder paths are built from two static roots that the
 * constructor sets, and the DsaDirectoryFallback and DownloadsDirectoryFallback flags choose
 * between those roots and any custom downloads location. LogSettings gathers every value through
 * the same getters and writes them to a caller-supplied log.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;
using System.IO;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Class to repsent settings stored in the local machine registry for DSA.
    /// This class supports reading the settings, while SettingsWriteController supports writing the settings.
    /// </summary>
    public class SettingsReadController : ISettingsRead
    {
        /// <summary>
        /// Registry value names under the settings key. Each getter passes one of these to the
        /// source, so renaming one changes which stored value is read.
        /// </summary>
        public const string LANGUAGE_SETTING_NAME = "LanguageSetting";
        public const string SYSTEM_DEFAULT_LANGUAGE = "SystemDefaultLanguage";
        public const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
        public const string OVERRIDE_INTEL_DETECTION_SETTING_NAME = "OverrideIntelDetection";
        public const string RESULTS_REFRESH_COUNT_SETTING_NAME = "ResultsRefreshCount";
        public const string RESULTS_REFRESH_TICKS_SETTING_NAME = "ResultsRefreshTicks";
        public const string NUMBER_UPDATES_AVAILABLE_SETTING_NAME = "NumberUpdatesAvailable";
        public const string AVAILABLE_UPDATE_IDS_SETTING_NAME = "AvailableUpdateIds";
        public const string NOTIFICATION_FREQUENCY_SETTING_NAME = "NotificationFrequency";
        public const string AUTO_DOWNLOAD_SETTING_NAME = "AutoDownload";
        public const string BETA_OPT_IN_SETTING_NAME = "BetaOptIn";
        public const string DOWNLOADS_DIRECTORY_SETTING_NAME = "DownloadsDirectory";
        public const string DOWNLOADS_DIRECTORY_FALLBACK_SETTING_NAME = "DownloadsDirectoryFallback";
        public const string DSA_DIRECTORY_SETTING_NAME = "DsaDirectory";
        public const string DSA_DIRECTORY_FALLBACK_SETTING_NAME = "DsaDirectoryFallback";
        public const string DATA_ENVIRONMENT_SETTING_NAME = "DataEnvironment";
        public const string DISABLE_AUTO_SELF_UPDATE_SETTING_NAME = "DisableAutoSelfUpdate";

        /// <summary>
        /// Folder names appended to the DSA root to form the data, downloads and log paths.
        /// </summary>
        public const string DATA_DIR_NAME = "Data";
        public const string DOWNLOADS_DIR_NAME = "Downloads";
        public const string LOGS_DIR_NAME = "Logs";
        public const string SERVICE_LOGS_DIR_NAME = "Service";
        public const string LOCAL_LOGS_DIR_NAME = "Local";
        public const string INSTALLS_LOGS_DIR_NAME = "Installs";

        /// <summary>
        /// Public setters let callers or tests replace the dependencies after construction, while
        /// the protected getters keep them readable only inside this class and its subclasses.
        /// </summary>
        public ISettingsSource SettingsSourceController { protected get; set; }
        public IBuildKind BuildKind { protected get; set; }
        public ILogging Logging { protected get; set; }
        public IFileSystemSafety FileSystemSafety { protected get; set; }

        /// <summary>
        /// Static, so every instance shares them. They stay null until a SettingsReadController is
        /// constructed, and each construction recomputes and overwrites them.
        /// </summary>
        public static string DefaultDsaDirectory { get; private set; }
        public static string DsaDirectoryFallback { get; private set; }

        /// <summary>
        /// The default dependencies are wired first and then the static roots are computed. The
        /// path getters below rely on the constructor having run, so that the roots are not null.
        /// </summary>
        public SettingsReadController()
        {
            // The following dependencies are set up by default, but can be changed afterwards if necessary
            SettingsSourceController = new SettingsSourceController();
            // The getters in this class log through Global.Logging directly, so replacing this
            // property does not redirect their error messages.
            Logging = Global.Logging;
            IFileSystem fileSystem = new FileSystemController();
            FileSystemSafety = new FileSystemSafetyController(fileSystem);
            BuildKind = new BuildKindController();

            // The default root is the common application data folder plus Intel\DSA; for example,
            // a folder of C:\ProgramData gives C:\ProgramData\Intel\DSA.
            string commonAppData = fileSystem.GetCommonApplicationDataFolder();
            DefaultDsaDirectory = Path.Combine(commonAppData, "Intel", "DSA");
            // The fallback root expands %SystemRoot% at construction time; with C:\Windows it
            // becomes C:\Windows\Temp\Intel\DSA.
            DsaDirectoryFallback = Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Temp", "Intel", "DSA");
        }

        /// <summary>
        /// Gets LanguageSetting setting. Default value is undefined.
        /// </summary>
        /// <returns>LanguageSetting setting</returns>
        public LanguageSetting GetLanguageSetting()
        {
            try
            {
                // With the default source, a missing value gives null and a non-numeric string
                // throws, which the catch below turns into undefined.
                int? value = SettingsSourceController.ReadIntSetting(LANGUAGE_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return LanguageSetting.undefined;
                }
                // A number that parses but matches no LanguageSetting member is logged and treated
                // the same as an unset value.
                if (!Enum.IsDefined(typeof(LanguageSetting), value))
                {
                    Global.Logging.TraceError(String.Format("{0} is not a valid {1} setting", value, LANGUAGE_SETTING_NAME), GetType(), "GetLanguageSetting");
                    return LanguageSetting.undefined;
                }
                return (LanguageSetting)value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get LanguageSetting setting", ex, GetType(), "GetLanguageSetting");
                return LanguageSetting.undefined;
            }
        }
        /// <summary>
        /// Checks the same stored value as GetLanguageSetting but only reports whether it is
        /// acceptable: a missing value counts as valid and an undefined enum number as invalid.
        /// </summary>
        public bool IsLanguageSettingValid()
        {
            try
            {
                int? value = SettingsSourceController.ReadIntSetting(LANGUAGE_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return true;
                }
                if (!Enum.IsDefined(typeof(LanguageSetting), value))
                {
                    Global.Logging.TraceError(String.Format("{0} is not a valid {1} setting", value, LANGUAGE_SETTING_NAME), GetType(), "IsLanguageSettingValid");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A read or parse exception is logged, and control then falls through to the final
                // return, so the setting is reported as valid.
                Global.Logging.TraceError("Unable to get LanguageSetting setting", ex, GetType(), "IsLanguageSettingValid");
            }
            return true;
        }

        /// <summary>
        /// Gets SystemDefaultLanguage setting. Default value is en (UserLanguage.English).
        /// </summary>
        /// <returns>SystemDefaultLanguage setting</returns>
        public Common.Rules.Enums.UserLanguage GetSystemDefaultLanguage()
        {
            try
            {
                // Created inside the try, so a failure while constructing it is caught and yields
                // English rather than the system-default language.
                var localizationController = new LocalizationController();
                int? value = SettingsSourceController.ReadIntSetting(SYSTEM_DEFAULT_LANGUAGE);
                // Missing and out-of-range values both defer to the operating system's language;
                // only an exception falls back to the fixed English value.
                if (value == null)
                {
                    // not specified. Take langauge from OS localization settings
                    return localizationController.GetUserLanguageFromSystemDefault();
                }
                if (!Enum.IsDefined(typeof(Common.Rules.Enums.UserLanguage), value))
                {
                    Global.Logging.TraceError(String.Format("{0} is not a valid {1} setting", value, SYSTEM_DEFAULT_LANGUAGE), GetType(), "GetSystemDefaultLanguage");
                    return localizationController.GetUserLanguageFromSystemDefault();
                }
                return (Common.Rules.Enums.UserLanguage)value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get SystemDefaultLanguage setting", ex, GetType(), "GetSystemDefaultLanguage");
                return Common.Rules.Enums.UserLanguage.en;
            }
        }

        /// <summary>
        /// Gets DataEnvironment setting. Default value is false.
        /// </summary>
        /// <returns>DataEnvironment setting</returns>
        public bool GetDataEnvironmentFlag()
        {
            try
            {
                // DataEnvironment is a presence flag. It is true whenever the value exists as a
                // string, whatever its content, and false when the value is absent.
                return SettingsSourceController.ReadFlag(DATA_ENVIRONMENT_SETTING_NAME);
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get DataEnvironment setting", ex, GetType(), "GetDataEnvironmentFlag");
                return false;
            }
        }

        /// <summary>
        /// Gets SourceEnvironment setting. The Default value is SourceEnvironment.prod.
        /// </summary>
        /// <returns>SourceEnvironment setting</returns>
        public SourceEnvironment GetSourceEnvironment()
        {
            // The developer settings that follow depend on the DataEnvironment flag, so a stored
            // SourceEnvironment is ignored and prod is returned until that flag is present.
            if (!GetDataEnvironmentFlag())
            {
                // don't allow this setting unless DataEnvironment is enabled
                return SourceEnvironment.prod;
            }

            try
            {
                // A null value, an unparseable number (through the catch) and an undefined enum
                // number all collapse to prod.
                int? value = SettingsSourceController.ReadIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return SourceEnvironment.prod;
                }
                if (!Enum.IsDefined(typeof(SourceEnvironment), value))
                {
                    Global.Logging.TraceError(String.Format("{0} is not a valid {1} setting", value, SOURCE_ENVIRONMENT_SETTING_NAME), GetType(), "GetSourceEnvironment");
                    return SourceEnvironment.prod;
                }
                return (SourceEnvironment)value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get SourceEnvironment setting", ex, GetType(), "GetSourceEnvironment");
                return SourceEnvironment.prod;
            }
        }

        /// <summary>
        /// Gets DisableAutoSelfUpdate setting.
        /// </summary>
        /// <returns>DisableAutoSelfUpdate setting</returns>
        public bool GetDisableAutoSelfUpdate()
        {
            if (!GetDataEnvironmentFlag())
            {
                // don't allow this setting unless DataEnvironment is enabled
                return false;
            }

            try
            {
                // The default source parses with bool.TryParse, so True or False in any letter
                // case is accepted and any other text throws into the catch.
                bool ? value = SettingsSourceController.ReadBoolSetting(DISABLE_AUTO_SELF_UPDATE_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return false;
                }
                return value.Value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get DisableAutoSelfUpdate setting", ex, GetType(), "GetDisableAutoSelfUpdate");
                return false;
            }
        }

        /// <summary>
        /// Gets OverrideIntelDetection setting. The Default value is false.
        /// </summary>
        /// <returns>OverrideIntelDetection setting</returns>
        public bool GetOverrideIntelDetection()
        {
            if (!GetDataEnvironmentFlag())
            {
                // don't allow this setting unless DataEnvironment is enabled
                return false;
            }

            try
            {
                // Gated like DisableAutoSelfUpdate; without DataEnvironment the stored value is
                // never read.
                bool? value = SettingsSourceController.ReadBoolSetting(OVERRIDE_INTEL_DETECTION_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return false;
                }
                return value.Value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get OverrideIntelDetection setting", ex, GetType(), "GetOverrideIntelDetection");
                return false;
            }
        }
        
        /// <summary>
        /// Gets ResultsRefreshCount setting. The Default value is 0.
        /// </summary>
        /// <returns>ResultsRefreshCount setting</returns>
        public int GetResultsRefreshCount()
        {
            try
            {
                // There is no range check here, so any parsed integer, including a negative one,
                // is returned as-is.
                int? value = SettingsSourceController.ReadIntSetting(RESULTS_REFRESH_COUNT_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return 0;
                }
                return value.Value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get ResultsRefreshCount setting", ex, GetType(), "GetResultsRefreshCount");
                return 0;
            }
        }

        /// <summary>
        /// Gets ResultsRefreshTicks setting. The Default value is DateTime.MinValue.
        /// </summary>
        /// <returns>ResultsRefreshTicks setting</returns>
        public long GetResultsRefreshTicks()
        {
            try
            {
                // The tick count is read as a raw string and parsed here instead of through the
                // source's integer reader, because tick counts exceed the int range.
                string value = SettingsSourceController.ReadStringSetting(RESULTS_REFRESH_TICKS_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return DateTime.MinValue.Ticks;
                }
                // DateTime.MinValue.Ticks is 0, so missing, malformed and failed reads all return
                // 0.
                if (!long.TryParse(value, out long longValue))
                {
                    Global.Logging.TraceError(value + " is not a valid ResultsRefreshTicks setting", GetType(), "GetResultsRefreshTicks");
                    return DateTime.MinValue.Ticks;
                }
                return longValue;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get ResultsRefreshTicks setting", ex, GetType(), "GetResultsRefreshTicks");
                return DateTime.MinValue.Ticks;
            }
        }

        /// <summary>
        /// Gets NumberUpdatesAvailable setting. The Default value is -1.
        /// </summary>
        /// <returns>NumberUpdatesAvailable setting</returns>
        public int GetNumberUpdatesAvailable()
        {
            try
            {
                int? value = SettingsSourceController.ReadIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return -1;
                }
                // Values below -1 are logged and reported as 0, while -1 itself is accepted and
                // equals the unset default. For example, -5 returns 0, -1 returns -1 and 3 returns
                // 3.
                if (value < -1)
                {
                    Global.Logging.TraceError(String.Format("{0} is not a valid {1} setting", value, NUMBER_UPDATES_AVAILABLE_SETTING_NAME), GetType(), "GetNumberUpdatesAvailable");
                    return 0;
                }
                return value.Value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get NumberUpdatesAvailable setting", ex, GetType(), "GetNumberUpdatesAvailable");
                return -1;
            }
        }

        /// <summary>
        /// Gets NotificationFrequency setting. The Default value is NotificationFrequencyEnum.perDay.
        /// </summary>
        /// <returns>NotificationFrequency setting</returns>
        public NotificationFrequencyEnum GetNotificationFrequency()
        {
            try
            {
                int? value = SettingsSourceController.ReadIntSetting(NOTIFICATION_FREQUENCY_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return NotificationFrequencyEnum.perDay;
                }
                if (!Enum.IsDefined(typeof(NotificationFrequencyEnum), value))
                {
                    // Unlike the other enum getters, an undefined number is raised as an
                    // exception, so the shared catch logs it and returns perDay.
                    throw new Exception(String.Format("{0} is not a valid {1} setting", value, NOTIFICATION_FREQUENCY_SETTING_NAME));
                }
                return (NotificationFrequencyEnum)value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get NotificationFrequency setting", ex, GetType(), "GetNotificationFrequency");
                return NotificationFrequencyEnum.perDay;
            }
        }

        /// <summary>
        /// Gets AutoDownload setting. The Default value is false.
        /// </summary>
        /// <returns>AutoDownload setting</returns>
        public bool GetAutoDownload()
        {
            try
            {
                // AutoDownload and BetaOptIn are ordinary stored booleans, not presence flags:
                // only a stored value that parses as true enables them, and neither depends on
                // DataEnvironment.
                bool? value = SettingsSourceController.ReadBoolSetting(AUTO_DOWNLOAD_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return false;
                }
                return value.Value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get AutoDownload setting", ex, GetType(), "GetAutoDownload");
                return false;
            }
        }

        /// <summary>
        /// Gets BetaOptIn setting. The Default value is false.
        /// </summary>
        /// <returns>BetaOptIn setting</returns>
        public bool GetBetaOptIn()
        {
            try
            {
                bool? value = SettingsSourceController.ReadBoolSetting(BETA_OPT_IN_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return false;
                }
                return value.Value;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get BetaOptIn setting", ex, GetType(), "GetBetaOptIn");
                return false;
            }
        }

        /// <summary>
        /// Gets AvailableUpdateIds setting.
        /// </summary>
        /// <returns>AvailableUpdateIds setting</returns>
        public string GetAvailableUpdateIds()
        {
            try
            {
                // A missing value becomes an empty string, so callers can use the result without a
                // null check.
                return SettingsSourceController.ReadStringSetting(AVAILABLE_UPDATE_IDS_SETTING_NAME) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Unable to get AvailableUpdateIds setting", ex, GetType(), "GetAvailableUpdateIds");
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Gets DSA directory. Default is %ProgramData%\Intel\DSA
        /// </summary>
        public string GetDsaDirectory()
        {
            // The flag is read on every call, so every path derived from the DSA directory
            // switches roots as soon as the flag is set or removed.
            if (GetDsaDirectoryFallback())
            {
                return DsaDirectoryFallback;
            }

            return DefaultDsaDirectory;
        }

        /// <summary>
        /// Returns the default root regardless of the fallback flag.
        /// </summary>
        public string GetDsaDirectoryNoFallback()
        {
            return DefaultDsaDirectory;
        }

        /// <summary>
        /// Indicates whether or not we're using a fallback directory for the DSA directory
        /// </summary>
        public bool GetDsaDirectoryFallback()
        {
            try
            {
                // Read failures here are logged through CrossSolutionCommon.SafeLogError instead
                // of Global.Logging, and they are treated as no fallback.
                return SettingsSourceController.ReadFlag(DSA_DIRECTORY_FALLBACK_SETTING_NAME);
            }
            catch (Exception ex)
            {
                CrossSolutionCommon.SafeLogError("Unable to get DsaDirectoryFallback setting", ex, GetType(), "GetDsaDirectoryFallback");
                return false;
            }
        }

        /// <summary>
        /// Gets downloads directory. Default is $(DSAFolder)\Downloads
        /// </summary>
        public string GetDownloadsDirectory()
        {
            // Computed up front, so the fallback, missing-value and exception paths all return the
            // same Downloads folder under whichever DSA root is active.
            var defaultDsaDirectory = Path.Combine(GetDsaDirectory(), DOWNLOADS_DIR_NAME);
            // The downloads fallback flag overrides any custom DownloadsDirectory and forces the
            // folder back under the DSA root.
            if (GetDownloadsDirectoryFallback())
            {
                return defaultDsaDirectory;
            }

            try
            {
                var value = SettingsSourceController.ReadStringSetting(DOWNLOADS_DIRECTORY_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return defaultDsaDirectory;
                }
                // A custom base gets Downloads appended; for example, D:\Files becomes
                // D:\Files\Downloads. An empty stored string is not null, so it yields the
                // relative path Downloads.
                return Path.Combine(value, DOWNLOADS_DIR_NAME);
            }
            catch (Exception ex)
            {
                CrossSolutionCommon.SafeLogError("Unable to get DownloadsDirectory setting", ex, GetType(), "GetDownloadsDirectory");
                return defaultDsaDirectory;
            }
        }

        /// <summary>
        /// Returns the custom downloads directory or the default DSA folder if not customized.
        /// </summary>
        public string GetDownloadsDirectoryBase()
        {
            // Unlike GetDownloadsDirectory, this ignores the downloads fallback flag and returns
            // the base folder without the Downloads suffix.
            var defaultDsaDirectory = GetDsaDirectory();

            try
            {
                var value = SettingsSourceController.ReadStringSetting(DOWNLOADS_DIRECTORY_SETTING_NAME);
                if (value == null)
                {
                    // not specified
                    return defaultDsaDirectory;
                }
                return value;
            }
            catch (Exception ex)
            {
                CrossSolutionCommon.SafeLogError("Unable to get DownloadsDirectory setting", ex, GetType(), "GetDownloadsDirectoryBase");
                return defaultDsaDirectory;
            }
        }

        /// <summary>
        /// Gets downloads directory fallback setting. Default is false.
        /// </summary>
        public bool GetDownloadsDirectoryFallback()
        {
            try
            {
                // A presence flag like the DSA fallback: any string value with this name turns it
                // on.
                return SettingsSourceController.ReadFlag(DOWNLOADS_DIRECTORY_FALLBACK_SETTING_NAME);
            }
            catch (Exception ex)
            {
                CrossSolutionCommon.SafeLogError("Unable to get DownloadsDirectoryFallback setting", ex, GetType(), "GetDownloadsDirectoryFallback");
                return false;
            }
        }

        /// <summary>
        /// Returns true if the downloads directory has been set to a custom location. 
        /// </summary>
        public bool IsCustomDownloadsDirectory()
        {
            // There is no try/catch here, so registry read exceptions reach the caller. An empty
            // stored string counts as not customized.
            return !String.IsNullOrEmpty(SettingsSourceController.ReadStringSetting(SettingsReadController.DOWNLOADS_DIRECTORY_SETTING_NAME));
        }

        /// <summary>
        /// Gets path to data directory.
        /// This directory is under DSAFolder.
        /// </summary>
        public string GetDsaDataDirectory()
        {
            // Each of these path getters builds on GetDsaDirectory, so all of them move to the
            // fallback root when the DsaDirectoryFallback flag is set; for example, Data becomes
            // <root>\Data.
            return Path.Combine(GetDsaDirectory(), DATA_DIR_NAME);
        }

        /// <summary>
        /// Gets path to log directory.
        /// This directory is under DSAFolder.
        /// </summary>
        public string GetDsaLogDirectory()
        {
            return Path.Combine(GetDsaDirectory(), LOGS_DIR_NAME);
        }

        /// <summary>
        /// Gets path to service log directory.
        /// This directory is under log directory.
        /// </summary>
        public string GetDsaServiceLogDirectory()
        {
            // Two levels below the root: <root>\Logs\Service.
            return Path.Combine(GetDsaDirectory(), LOGS_DIR_NAME, SERVICE_LOGS_DIR_NAME);
        }

        /// <summary>
        /// Gets path to local log directory.
        /// This directory is under log directory.
        /// </summary>
        public string GetDsaLocalLogDirectory()
        {
            return Path.Combine(GetDsaDirectory(), LOGS_DIR_NAME, LOCAL_LOGS_DIR_NAME);
        }

        /// <summary>
        /// Gets path to installs log directory.
        /// This directory is under log directory.
        /// </summary>
        public string GetDsaInstallsLogDirectory()
        {
            return Path.Combine(GetDsaDirectory(), LOGS_DIR_NAME, LOCAL_LOGS_DIR_NAME, INSTALLS_LOGS_DIR_NAME);
        }

        /// <summary>
        /// Logs all settings using thr given logging controller
        /// </summary>
        /// <param name="logging">logging controller</param>
        public void LogSettings(ILogging logging)
        {
            // All values are gathered before any logging starts. Each getter does its own registry
            // reads and catches its own failures, so one bad setting does not stop the others from
            // being logged.
            LanguageSetting languageSetting = GetLanguageSetting();
            SourceEnvironment sourceEnvironment = GetSourceEnvironment();
            bool overrideIntelDetection = GetOverrideIntelDetection();
            NotificationFrequencyEnum notificationFrequency = GetNotificationFrequency();
            bool autoDownload = GetAutoDownload();
            bool optIn = GetBetaOptIn();
            var DSADirectory = GetDsaDirectory();
            var downloadDirectory = GetDownloadsDirectoryBase();

            // DataEnvironment is read again here only to decide which developer lines to log; the
            // gated getters above have already checked it themselves.
            bool dataEnvironment = GetDataEnvironmentFlag();
            bool disableAutoSelfUpdate = GetDisableAutoSelfUpdate();

            // Dev vs. beta build
            if (!BuildKind.IsProdBuild())
            {
                // Build-kind details are logged only for non-production builds.
                logging.TraceInformation(String.Format("IsDevBuild: {0}", BuildKind.IsDevBuild()), GetType(), "LogSettings");
                logging.TraceInformation(String.Format("IsBetaBuild: {0}", BuildKind.IsBetaBuild()), GetType(), "LogSettings");
            }

            // Configurable by settings
            logging.TraceInformation(String.Format("LanguageSetting: {0}", languageSetting), GetType(), "LogSettings");
            // The developer settings are listed only when DataEnvironment is present, which
            // matches the gating in their getters.
            if (dataEnvironment)
            {
                logging.TraceInformation("DataEnvironment: enabled", GetType(), "LogSettings");
                logging.TraceInformation(String.Format("SourceEnvironment: {0}", sourceEnvironment), GetType(), "LogSettings");
                logging.TraceInformation(String.Format("OverrideIntelDetection: {0}", overrideIntelDetection), GetType(), "LogSettings");
                // DisableAutoSelfUpdate is listed only on developer builds, even when
                // DataEnvironment is on.
                if (BuildKind.IsDevBuild())
                {
                    logging.TraceInformation(String.Format("DisableAutoSelfUpdate: {0}", disableAutoSelfUpdate), GetType(), "LogSettings");
                }
            }
            logging.TraceInformation(String.Format("NotificationFrequency: {0}", notificationFrequency), GetType(), "LogSettings");
            logging.TraceInformation(String.Format("AutoDownload: {0}", autoDownload), GetType(), "LogSettings");
            logging.TraceInformation(String.Format("BetaOptIn: {0}", optIn), GetType(), "LogSettings");
            // The DSA directory is logged only when it equals the default root, compared without
            // regard to case, so it is skipped under the fallback root.
            if (DSADirectory.Equals(DefaultDsaDirectory, StringComparison.OrdinalIgnoreCase)) // skip the DSA directory path info if we're using fallback
            {
                logging.TraceInformation("DsaDirectory: " + DSADirectory, GetType(), "LogSettings");
            }

            // The downloads directory is skipped when the downloads fallback flag is set. It is
            // also skipped when the base equals the fallback DSA root, which happens when the DSA
            // fallback is active and no custom downloads folder is stored.
            if (!GetDownloadsDirectoryFallback() && !downloadDirectory.Equals(DsaDirectoryFallback, StringComparison.OrdinalIgnoreCase)) // skip the downloads directory path info if we're using fallback
            {
                logging.TraceInformation("DownloadsDirectory: " + downloadDirectory, GetType(), "LogSettings");
            }
        }
    }
}
