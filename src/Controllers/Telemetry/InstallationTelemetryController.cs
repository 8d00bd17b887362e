/*
 * Gathers installation telemetry for an installer and reports it as GET requests. Command-line
 * arguments are matched against each TelemetryCommandLineArg description and parsed
 * case-insensitively into an InstallationTelemetryDetails. An installation GUID is read from,
 * validated in, or generated into the product's LocalMachine registry key. RecordEvent turns a
 * resource, an action and an optional version and result into a URL path, which it sends through
 * the network controller, where the user agent built by CreateUserAgent is also stored.
 * GetInstallationId throws on any missing or malformed value, while the public methods that write
 * to the registry or send requests catch and log failures.
 */
using Intel.DSA.Common.Helpers;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Network;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Holds one network controller per instance, so a user agent set through one instance is read
    /// back by GetUserAgent on that same instance.
    /// </summary>
    public class InstallationTelemetryController
    {
        private readonly ILogging _logging;
        /// <summary>
        /// Not readonly so SetRegistryController can swap it after construction; every registry
        /// read and write below goes through this field.
        /// </summary>
        private IRegistry _registryController;
        private readonly Network.TelemetryNetworkController _networkController;

        /// <summary>
        /// C'tor
        /// </summary>
        public InstallationTelemetryController(ILogging logging)
        {
            // Logging is required because nearly every method reports its failures through it
            // instead of throwing.
            if (logging == null)
            {
                throw new ArgumentNullException(nameof(logging));
            }

            _logging = logging;
            // Concrete registry access by default; SetRegistryController replaces it for the calls
            // that follow.
            _registryController = new Computer.RegistryController();
            _networkController = new Network.TelemetryNetworkController(logging);
        }

        /// <summary>
        /// Get the details from the installer's command line
        /// </summary>
        public InstallationTelemetryDetails GetDetailsFromCommandLine(string commandLine)
        {
            var details = new InstallationTelemetryDetails();
            try
            {
                // Splitting on single spaces means a quoted value containing spaces becomes
                // several pieces. A null command line throws here and is caught, so an empty
                // details object comes back.
                details = GetDetailsFromArgs(commandLine.Split(' '));
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to acquire telemetry detail args", e, GetType(), nameof(GetDetailsFromCommandLine));
            }

            return details;
        }

        /// <summary>
        /// Get the details from the installers args
        /// Returns the details acquired during the arg processing
        /// </summary>
        public InstallationTelemetryDetails GetDetailsFromArgs(string[] args)
        {
            var details = new InstallationTelemetryDetails();
            try
            {
                // Walks every enum value rather than the args, so each supported argument is
                // looked up once and argument order on the command line does not matter.
                foreach (var arg in Enum.GetValues(typeof(TelemetryCommandLineArg)))
                {
                    // The per-argument try keeps one bad value from discarding the others: an
                    // unparsable SourceEnvironment is logged, and SourceInstaller can still be
                    // filled.
                    try
                    {
                        var argName = ((TelemetryCommandLineArg)arg).GetDescription();
                        var argValue = InstallationHelpers.GetArgValue(argName, args);
                        // GetArgValue gives null for an argument that is absent, which leaves the
                        // matching detail at its default.
                        if (argValue == null)
                        {
                            continue;
                        }

                        PopulateDetail((TelemetryCommandLineArg)arg, argValue, details);
                    }
                    catch (Exception e)
                    {
                        _logging.TraceError($"Error telemetry detail arg {arg}", e, GetType(), nameof(GetDetailsFromArgs));
                    }
                }
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to acquire telemetry detail args", e, GetType(), nameof(GetDetailsFromArgs));
            }

            return details;
        }

        /// <summary>
        /// Get the installation ID from the registry, throws if registry key does not exist, registry value does not exist, or value is in bad format
        /// </summary>
        public string GetInstallationId()
        {
            // Three checks in order (key, then string value, then GUID format) so the thrown
            // message names the first thing that is missing.
            if (!_registryController.DoesKeyExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant"))
            {
                throw new Exception("Software\\Intel\\Driver and Support Assistant registry key does not exist");
            }

            object _;
            var doesValueExist = _registryController.DoesValueExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId", RegistryValueKind.String, out _);
            if (!doesValueExist)
            {
                throw new Exception("InstallationId registry value does not exist");
            }

            var installationId = _registryController.GetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId");
            // Only the dashed "D" form passes, so a stored value in braces or without dashes is
            // rejected even though it is a GUID.
            if (string.IsNullOrEmpty(installationId) || !IsValidInstallationId(installationId))
            {
                throw new Exception($"{installationId} is not a valid installation ID");
            }

            // Re-formatting normalises the case: a stored "6F9619FF-8B86-D011-B42D-00C04FC964FF"
            // comes back as "6f9619ff-8b86-d011-b42d-00c04fc964ff".
            return FormatGuid(new Guid(installationId));
        }

        /// <summary>
        /// Get the installation ID from the registry, generate one if it doesn't already exist in proper format
        /// </summary>
        public string GetOrGenerateInstallationId()
        {
            string installationId;
            try
            {
                installationId = GetInstallationId();
            }
            catch (Exception e)
            {
                // Any reason GetInstallationId failed, including a malformed stored value, leads
                // to a fresh GUID overwriting it.
                _logging.TraceError(e, GetType(), nameof(GetOrGenerateInstallationId));
                var newGuid = Guid.NewGuid();
                // The write result is discarded, so the new ID is returned even when the registry
                // write failed and was only logged.
                SetInstallationIdInternal(newGuid);
                installationId = FormatGuid(newGuid);
            }

            return installationId;
        }

        /// <summary>
        /// Get the user agent
        /// </summary>
        public UserAgent GetUserAgent()
        {
            return _networkController.GetUserAgent();
        }

        /// <summary>
        /// Send an event to the server to record a successful install or uninstall
        /// </summary>
        public async Task RecordEvent(TelemetryResource resource, TelemetryAction action, SourceEnvironment? sourceEnvironment, string toVersion = null, string result = null, string resultDetail = null)
        {
            try
            {
                var requestUri = GetRequest(resource, action, sourceEnvironment, toVersion, result, resultDetail);
                // A false result is logged like an exception; neither case reaches the caller.
                var isSuccess = await _networkController.SendGetRequest(requestUri);
                if (!isSuccess)
                {
                    _logging.TraceError("Failed to record event", GetType(), nameof(RecordEvent));
                }
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to record event", e, GetType(), nameof(RecordEvent));
            }
        }

        /// <summary>
        /// Construct a valid user agent from the args
        /// </summary>
        public static UserAgent CreateUserAgent(TelemetryProgramName programName, string programVersion, string installationId, TelemetryInvokedProgramName? invokedProgram = null, TelemetryRequestInitiator? requestInitiator = null, string installedDsaVersion = null)
        {
            // The optional enums use ?. so an unset invoked program or initiator leaves that user
            // agent field null.
            var userAgent = new UserAgent
            {
                ProgramName = programName.GetDescription(),
                ProgramVersion = programVersion,
                InvokedProgram = invokedProgram?.GetInstallationTelemetryDescription(),
                RequestInitiator = requestInitiator?.GetInstallationTelemetryDescription(),
                InstalledDsaVersion = installedDsaVersion,
                InstallationId = installationId,
            };
            return userAgent;
        }

        /// <summary>
        /// Set the user agent for the life of the process
        /// Does not allow overwriting current value
        /// </summary>
        public bool SetUserAgent(UserAgent userAgent)
        {
            var userAgentSet = false;
            try
            {
                userAgentSet = _networkController.SetUserAgent(userAgent);
                if (!userAgentSet)
                {
                    // The network controller reports false when it refuses the value, and this
                    // message treats that as a value already being present.
                    _logging.TraceWarning("Failed to set user agent, already set previously", GetType(), nameof(SetUserAgent));
                }
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to set user agent", e, GetType(), nameof(SetUserAgent));
            }

            return userAgentSet;
        }

        /// <summary>
        /// Sets the installation ID in the registry after parsing it and ensuring its valid
        /// </summary>
        public bool SetInstallationId(string installationId)
        {
            var installationIdSet = false;

            try
            {
                string currentInstallationId = null;
                try
                {
                    // A missing or invalid stored ID leaves currentInstallationId null, which
                    // makes the comparison below fall through to a write.
                    currentInstallationId = GetInstallationId();
                }
                catch (Exception)
                {
                    // no valid installation ID is stored yet
                }

                // The comparison ignores case because GetInstallationId returns lowercase while
                // the caller may pass uppercase. string.Compare also treats two nulls as equal, so
                // a null argument with no stored ID returns true without writing.
                if (string.Compare(currentInstallationId, installationId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }

                // The caller's string is written as given, not re-formatted, once
                // SetInstallationIdInternal has checked it is in "D" form.
                installationIdSet = SetInstallationIdInternal(installationId);
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to set installation id", e, GetType(), nameof(SetInstallationId));
            }

            return installationIdSet;
        }

        /// <summary>
        /// Format guid in DSA expected format with dashes
        /// </summary>
        public static string FormatGuid(Guid guid)
        {
            return guid.ToString("D");
        }

        public static string GetInstalledDsaVersion()
        {
            try
            {
                // Returns null, not an empty string, when the tray executable is absent or its
                // version cannot be read.
                var pathToExecutable = Path.Combine(CommonConstants.ProgramFilesDir, "Intel\\Driver and Support Assistant", "DSATray.exe");
                if (!File.Exists(pathToExecutable))
                {
                    return null;
                }

                var versionInfo = FileVersionInfo.GetVersionInfo(pathToExecutable);

                return versionInfo.ProductVersion;
            }
            catch
            {
                return null;
            }
        }

        internal void SetRegistryController(IRegistry registryController)
        {
            _registryController = registryController;
        }

        internal static bool IsValidInstallationId(string installationId)
        {
            // "D" requires 32 hex digits in 8-4-4-4-12 dashed groups with no braces.
            if (!Guid.TryParseExact(installationId, "D", out _))
            {
                return false;
            }
            return true;
        }

        internal Uri GetRequest(TelemetryResource resource, TelemetryAction action, SourceEnvironment? sourceEnvironment, string toVersion = null, string result = null, string resultDetail = null)
        {
            var builder = new StringBuilder();
            if (!sourceEnvironment.HasValue)
            {
                // A null environment falls back to production; any enum value not listed in
                // GetRequestBase also lands on the production base.
                sourceEnvironment = SourceEnvironment.PROD;
            }

            var resourceString = resource.GetInstallationTelemetryDescription();
            var actionString = action.GetInstallationTelemetryDescription();
            builder.Append(GetRequestBase(sourceEnvironment.Value) + "/" + resourceString + "/" + actionString);

            if (!string.IsNullOrEmpty(toVersion))
            {
                builder.Append("/" + toVersion);
            }

            // resultDetail is appended only after a result, so a detail without a result is
            // dropped. With no toVersion and result "failed", the path is
            // base/resource/action/failed.
            if (!string.IsNullOrEmpty(result))
            {
                builder.Append("/" + result);
                if (!string.IsNullOrEmpty(resultDetail))
                {
                    builder.Append("/" + resultDetail);
                }
            }

            // Segments are appended without escaping; text that does not form a valid URI throws
            // here, and RecordEvent catches and logs it.
            var requestUri = new Uri(builder.ToString());
            return requestUri;
        }

        private void SetInstallationIdInternal(Guid installationId)
        {
            SetInstallationIdInternal(FormatGuid(installationId));
        }

        private bool SetInstallationIdInternal(string installationId)
        {
            try
            {
                if (!IsValidInstallationId(installationId))
                {
                    throw new Exception($"The provided installation ID {installationId} is invalid");
                }

                // The key is created first so that a first-time write on a clean machine does not
                // fail for a missing key.
                _registryController.CreateKeyIfNotExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant");
                _registryController.SetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId", installationId);
                return true;
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to set installation ID in registry", e, GetType(), nameof(SetInstallationIdInternal));
                return false;
            }
        }

        private string GetRequestBase(SourceEnvironment sourceEnvironment)
        {
            switch (sourceEnvironment)
            {
                case SourceEnvironment.CERT1:
                    return "https://telemetry-qa.example/v2";
                case SourceEnvironment.DEV:
                    return "https://telemetry-dev.example/v2";
                case SourceEnvironment.INT:
                    return "https://telemetry-preprod.example/v2";
                default:
                    return "https://telemetry.example/v2";
            }
        }

        private void PopulateDetail(TelemetryCommandLineArg telemetryArg, string argContent, InstallationTelemetryDetails telemetryDetails)
        {
            switch (telemetryArg)
            {
                case TelemetryCommandLineArg.SourceEnvironment:
                    // Enum.Parse with ignoreCase true accepts "dev" or "DEV"; an unknown name
                    // throws and is logged per argument by GetDetailsFromArgs.
                    telemetryDetails.SourceEnvironment = (SourceEnvironment)Enum.Parse(typeof(SourceEnvironment), argContent, true);
                    break;
                case TelemetryCommandLineArg.SourceInstaller:
                    telemetryDetails.InvokedProgramName = (TelemetryInvokedProgramName)Enum.Parse(typeof(TelemetryInvokedProgramName), argContent, true);
                    break;
                case TelemetryCommandLineArg.SourceInstallerAction:
                    telemetryDetails.RequestInitiator = (TelemetryRequestInitiator)Enum.Parse(typeof(TelemetryRequestInitiator), argContent, true);
                    break;
                default:
                    // Reached for any enum value that has a description but no field in the
                    // details, which the caller logs and skips.
                    throw new Exception($"Unsupported arg {telemetryArg}");
            }
        }
    }
}
