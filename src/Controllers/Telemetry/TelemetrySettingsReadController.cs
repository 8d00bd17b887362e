/*
 * Reads telemetry environment settings from the local machine registry under the shared settings
 * key. GetSourceEnvironment first asks GetDataEnvironmentFlag whether the DataEnvironment value
 * exists, and only then reads SourceEnvironment, parses it as an integer and casts it to the enum.
 * A missing flag, missing or unparsable value, undefined number or any exception all yield PROD.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class TelemetrySettingsReadController : ISettingsRead
    {
        private readonly IRegistry _registryController;
        private readonly ILogging _logging;

        public const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
        public const string DATA_ENVIRONMENT_SETTING_NAME = "DataEnvironment";

        public TelemetrySettingsReadController(ILogging logging, IRegistry registryController)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
            _registryController = registryController;
        }

        public bool GetDataEnvironmentFlag()
        {
            try
            {
                // The flag counts as set when a string value with this name exists; the value
                // itself is discarded, so its content never matters.
                var doesValueExist = _registryController.DoesValueExist(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, DATA_ENVIRONMENT_SETTING_NAME, RegistryValueKind.String, out object _);
                return doesValueExist;
            }
            catch (Exception ex)
            {
                // A registry failure reads as flag off, which makes GetSourceEnvironment return
                // PROD.
                _logging.TraceError("Unable to get DataEnvironment setting", ex, GetType(), nameof(GetDataEnvironmentFlag));
                return false;
            }
        }

        public SourceEnvironment GetSourceEnvironment()
        {
            var isDataEnvironment = GetDataEnvironmentFlag();
            if (!isDataEnvironment)
            {
                return SourceEnvironment.PROD;
            }

            try
            {
                var sourceEnvironmentIntString = _registryController.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, SOURCE_ENVIRONMENT_SETTING_NAME);
                if (sourceEnvironmentIntString == null)
                {
                    // These throws go to the catch below, which logs them and returns PROD.
                    throw new ArgumentOutOfRangeException("No value for SourceEnvironment in registry");
                }

                // For example, a stored "abc" fails here, while a number with surrounding text is
                // also rejected.
                var hasParsedInt = int.TryParse(sourceEnvironmentIntString, out var sourceEnvironmentInt);
                if (!hasParsedInt)
                {
                    throw new ArgumentOutOfRangeException("Failed to parse an int from SourceEnvironment");
                }

                // A string that parses, say "7", still falls back to PROD when no enum member has
                // that number.
                var isValidValue = Enum.IsDefined(typeof(SourceEnvironment), sourceEnvironmentInt);
                if (!isValidValue)
                {
                    _logging.TraceError($"{sourceEnvironmentInt} is not a valid {SOURCE_ENVIRONMENT_SETTING_NAME} setting", GetType(), nameof(GetSourceEnvironment));

                    return SourceEnvironment.PROD;
                }

                return (SourceEnvironment)sourceEnvironmentInt;
            }
            catch (Exception ex)
            {
                _logging.TraceError("Unable to get SourceEnvironment setting", ex, GetType(), nameof(GetSourceEnvironment));

                return SourceEnvironment.PROD; // Always fallback to PROD
            }
        }
    }
}
