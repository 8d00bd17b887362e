/*
 * Shared static helpers for a Windows client: build-kind checks passed on to a replaceable
 * BuildKind object, invariant date text, numeric version comparison, Windows service start and
 * stop with bounded waits, a .NET Framework release check, dev-time service-name lookup through
 * WMI, and copying installer logs with user-folder names masked. CompareVersionStrings falls back
 * to CompareVersions, through MaskController, when System.Version cannot parse a string.
 * CopySystemInstallerLogs and CopyInstallerLogs scan temp folders through
 * CopyInstallerLogsInternal, which hands each file to CopyMatchingFile. Each level swallows its
 * own exceptions, so neither public copy method throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Xml;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Helpers {
	public static class Common {
		/// <summary>
		/// Settable, so IsBetaBuild, IsDevBuild and IsProdBuild, and through IsProdBuild also
		/// GetServiceName, answer with whatever implementation is assigned at the time of the call.
		/// </summary>
		public static IBuildKind BuildKind { get; set; } = new BuildKindController();

		public const string IDSA_OS_ID_REGISTRY_NAME = "DsaId";

		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		/// <summary>
		/// Month and day have no leading zeros and the year has four digits; both date methods
		/// below use it, so a round trip keeps the date but drops any time of day.
		/// </summary>
		public const string XML_DATE_FORMAT = "M/d/yyyy";

		//Query constants
		public const string BIOS = "BIOS";
		public const string UNKNOWN_VERSION = "UNKNOWN";
		public const string TRAY_SERVICE_ENDPOINT = "net.pipe://localhost/dsatray/tray";
		public const string INTEL_FOLDER_NAME = "Intel";
		public const string DSA_FOLDER_NAME = "DSA";
		public const string TEMP_FOLDER_NAME = "Temp";

		//SERVICE command strings
		public const string OPEN_DSA_IN_BROWSER = "openbrowser";
		public const string INSTALL_COMMAND = "install";
		public const string INSTALL_LAUNCH_COMMAND = "installstartup";
		public const string STOP_TRAY_COMMAND = "stoptray";
		public const string OPEN_FOLDER_COMMAND = "openfolder";
		public const string OPEN_ICIP_COMMAND = "openicip";
		public const string OPEN_FOLDER_DIALOG_COMMAND = "openfolderdialog";
		public const string RESTART_TRAY_LOGGING_COMMAND = "restarttraylogging";
		public const string UPDATE_TRAY_LANGUAGE_COMMAND = "updatetraylanguage";
		public const string TRAY_LOG_FILE = "Tray.log";

		//UPDATE PARAMETERS
		public const string FROM_NOTIF_PARAMETER = "fromnotif";
		public const string UPDATE_NOW_PARAMETER = "updatenow";

		public static string GetInvariantDateString(DateTime date) {
			return date.ToString(XML_DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime GetInvariantDate(string dateString) {
			return XmlConvert.ToDateTime(dateString, XML_DATE_FORMAT);
		}

		public static bool IsBetaBuild() {
			return BuildKind.IsBetaBuild();
		}

		public static bool IsDevBuild() {
			return BuildKind.IsDevBuild();
		}

		/// <summary>
		/// Method to determine if the build is production. This method is used to determine the backend environment to target and other configuration specific variables
		/// </summary>
		/// <returns></returns>
		public static bool IsProdBuild() {
			return BuildKind.IsProdBuild();
		}

		/// <summary>
		/// Returns the first non-zero CompareTo result over matching positions, so negative means
		/// the installed version is lower, zero equal, and positive higher. Any exception,
		/// including one from a null array, is logged and gives -1, the same value used for an
		/// empty installed array.
		/// </summary>
		public static  int CompareVersions(int[] installedVersionComponents, int[] updateVersionComponents, ILogging logger) {
			int result = -1;
			try {
				// Check for the empty case
				if (installedVersionComponents.SequenceEqual(new int[0])) {
					return result;
				}

				if (installedVersionComponents.Length == 0 && updateVersionComponents.Length == 0) {
					logger?.TraceWarning("UpdateVersion and InstalledVersion are not valid, installedVersionComponents and updateVersionComponents are empty", typeof(Common));
					return result;
				}

				if (installedVersionComponents.Length == 0) {
					logger?.TraceWarning("InstalledVersion is not valid, installedVersionComponents is empty", typeof(Common));
					return result;
				}

				if (updateVersionComponents.Length == 0) {
					logger?.TraceWarning("UpdateVersion is not valid, updateVersionComponents is empty", typeof(Common));
					// An empty update array against a non-empty installed one reports the
					// installed version as newer, so [1] against [] returns 1.
					return 1;
				}

				// Make array lengths equal
				if (installedVersionComponents.Length < updateVersionComponents.Length) {
					int oldSize = installedVersionComponents.Length;
					// Array.Resize allocates a new array, so only the local reference grows and
					// the caller's array is left as it was. Missing trailing parts count as 0, so
					// [1,2] against [1,2,5] becomes [1,2,0] against [1,2,5].
					Array.Resize<int>(ref installedVersionComponents, updateVersionComponents.Length);
					for (int i = oldSize; i < installedVersionComponents.Length; i++) {
						installedVersionComponents[i] = 0;
					}
				}
				else if (updateVersionComponents.Length < installedVersionComponents.Length) {
					int oldSize = updateVersionComponents.Length;
					Array.Resize<int>(ref updateVersionComponents, installedVersionComponents.Length);
					for (int i = oldSize; i < updateVersionComponents.Length; i++) {
						updateVersionComponents[i] = 0;
					}
				}

				result = 0;
				int index = 0;
				// Stops at the first differing component. Traced for [1,2,0] against [1,2,5]: 1 vs
				// 1 gives 0, 2 vs 2 gives 0, and 0 vs 5 gives a negative result. [1,2] against
				// [1,2,0] compares equal and returns 0.
				while (result == 0 && index < installedVersionComponents.Length) {
					var installedComponentInt = installedVersionComponents[index];
					var updateComponentInt = updateVersionComponents[index];
					result = installedComponentInt.CompareTo(updateComponentInt);
					index++;
				}
			}
			catch (Exception ex) {
				logger?.TraceError(ex, typeof(Common));
			}

			return result;
		}

		/// <summary>
		/// Tries System.Version first, which needs two to four numeric parts and ranks a missing
		/// part below zero, so "1.2" against "1.2.0" returns -1 on this path. Any string that
		/// Version rejects, null included, throws into the catch. There
		/// MaskController.ApplyComparisonMask turns each string into an int array, and
		/// CompareVersions compares the arrays without a logger.
		/// </summary>
		public static int CompareVersionStrings(string version1, string version2, ILogging logging) {
			try {
				Version v1 = new Version(version1);
				Version v2 = new Version(version2);

				if (v1 > v2) {
					return 1;
				}
				if (v1 == v2) {
					return 0;
				}
				return -1;
			} catch {
				int[] installedVersionComponents = MaskController.ApplyComparisonMask(version1, null, logging);
				int[] updateVersionComponents = MaskController.ApplyComparisonMask(version2, null, logging);
				return CompareVersions(installedVersionComponents, updateVersionComponents, null);
			}
		}

		public static string DsaVersionString { get; set; }
		public static Version DsaVersion { get; set; }
		public static string InstallationId { get; set; }
		
		/// <summary>
		/// The four listed values, matched case-sensitively, get " (REV C)" and every other value
		/// gets " (REV D)". So "3B" gives "3B (REV C)", "3b" gives "3b (REV D)", and null gives "
		/// (REV D)", because concatenation treats null as empty.
		/// </summary>
		public static string TranslateDualBandRevision(string revisionValue) {
			return revisionValue == "3B" ||
			       revisionValue == "43" ||
			       revisionValue == "48" ||
			       revisionValue == "50"
				? revisionValue + " (REV C)"
				: revisionValue + " (REV D)";
		}

		// Hard timeout for service transitions: 60 seconds
		private const int SERVICE_START_STATE_CHANGE_WAIT_TIME = 60;
		private const int SERVICE_STOP_STATE_CHANGE_WAIT_TIME = 60;

		/// <summary>
		/// Moves the service to Running from its current state, waiting up to 60 seconds per wait.
		/// PausePending and StopPending first wait for that transition to finish and then issue
		/// Continue or Start, so they can wait twice. A service already Running hits the default
		/// case and succeeds with no call. On success the method returns true with errorMessage
		/// null. A wait timeout, or any other exception such as for an unknown service name,
		/// returns false with a message.
		/// </summary>
		public static bool StartService(string serviceName, out string errorMessage) {
			errorMessage = null;

			try {
				using (ServiceController serviceController = new ServiceController(serviceName)) {
					switch (serviceController.Status) {
						case ServiceControllerStatus.Stopped:
							serviceController.Start();
							serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.Paused:
							serviceController.Continue();
							serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.StartPending:
						case ServiceControllerStatus.ContinuePending:
							serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.PausePending:
							serviceController.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							serviceController.Continue();
							serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.StopPending:
							serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							serviceController.Start();
							serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_STATE_CHANGE_WAIT_TIME));
							break;
						default:
							break;
					}
				}
			} catch (System.ServiceProcess.TimeoutException) {
				errorMessage = String.Format("Failed to start {0} within {1} seconds", serviceName, SERVICE_START_STATE_CHANGE_WAIT_TIME);
				return false;
			} catch (Exception e) {
				errorMessage = String.Format("Failed to start {0}: {1}", serviceName, e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Mirrors StartService toward Stopped. Stopped succeeds at once, Running and Paused get
		/// Stop, and the start, continue and pause pending states first wait for their transition
		/// to settle before Stop. StopPending only waits.
		/// </summary>
		public static bool StopService(string serviceName, out string errorMessage) {
			errorMessage = null;

			try {
				using (ServiceController serviceController = new ServiceController(serviceName)) {
					switch (serviceController.Status) {
						case ServiceControllerStatus.Stopped:
							break;
						case ServiceControllerStatus.Running:
						case ServiceControllerStatus.Paused:
							serviceController.Stop();
							serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STOP_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.StartPending:
						case ServiceControllerStatus.ContinuePending:
							serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STOP_STATE_CHANGE_WAIT_TIME));
							serviceController.Stop();
							serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STOP_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.PausePending:
							serviceController.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromSeconds(SERVICE_STOP_STATE_CHANGE_WAIT_TIME));
							serviceController.Stop();
							serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STOP_STATE_CHANGE_WAIT_TIME));
							break;
						case ServiceControllerStatus.StopPending:
							serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STOP_STATE_CHANGE_WAIT_TIME));
							break;
					}
				}
			} catch (System.ServiceProcess.TimeoutException) {
				errorMessage = String.Format("Failed to stop {0} within {1} seconds", serviceName, SERVICE_STOP_STATE_CHANGE_WAIT_TIME);
				return false;
			} catch (Exception e) {
				errorMessage = String.Format("Failed to stop {0}: {1}", serviceName, e);
				return false;
			}

			return true;
		}

		// Returns true if the installed .NET Framework release is at least the required release
		public static bool IsRequiredDotNetVersionInstalled() {
			// Stays null when the registry lookup throws. A lifted comparison with null is false,
			// so a failed lookup reads as not installed. A Release of 394802 passes and 394801
			// fails.
			int? releaseKey = null;
			try {
				releaseKey = GetDotNetRelease();
			} catch (Exception e) {
				Logging.TraceWarning(e, typeof(Common));
			}

			int releaseVersion461 = 394802;
			return releaseKey >= releaseVersion461;
		}

		/// <summary>
		/// Returns the name for the service located right next to the executing service from
		/// the registry or, if the service can't be found, the default name.
		/// </summary>
		/// <param name="selfProjectName">The project name of the service the the method is being called from. This will determine where to look within the directory structure.</param>
		/// <param name="serviceToGetProjectName">The project name of the service we want the name for. This will determine where to look within the directory structure.</param>
		/// <param name="serviceToGetFilename">The file name to search for in the service to get directory.</param>
		/// <param name="defaultServiceName">If the service is not found, this name will be returned.</param>
		/// <returns></returns>
		public static string GetServiceName(string selfProjectName, string serviceToGetProjectName, string serviceToGetFilename, string defaultServiceName) {
			// Production builds skip the lookup and always get defaultServiceName. Otherwise the
			// executing folder must contain the root folder named in dirToCheck followed by
			// selfProjectName\bin. The target file is then looked for under
			// serviceToGetProjectName\bin\Debug in that root, and after that under bin\x86\Debug.
			if (!IsProdBuild()) {
				try {
					// CodeBase is a file URI, so it is passed through Uri.LocalPath to get a plain
					// directory path.
					string executingDll = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
					Uri executingUri = new Uri(executingDll);
					string executingPath = Path.GetDirectoryName(executingUri.LocalPath);

					string dirToCheck = Path.Combine("applications.support.os-agnostic.dsa.dsa-client", selfProjectName, "bin");

					if (executingPath.IndexOf(dirToCheck, StringComparison.OrdinalIgnoreCase) > -1) {
						// Cuts the path just after the root folder name: for
						// X:\w\<root>\Svc\bin\Debug with selfProjectName Svc, rootPath is
						// X:\w\<root>.
						string rootPath = executingPath.Substring(0, executingPath.IndexOf(dirToCheck, StringComparison.OrdinalIgnoreCase) + "applications.support.os-agnostic.dsa.dsa-client".Length);
						string serviceDirectory = Path.Combine(rootPath, serviceToGetProjectName, "bin", "Debug");
						var serviceFileName = Path.Combine(serviceDirectory, serviceToGetFilename);

						if (!File.Exists(serviceFileName)) {
							Logging.TraceWarning("No file with path " + serviceFileName + " found. Trying x86", typeof(Common));
							serviceDirectory = Path.Combine(rootPath, serviceToGetProjectName, "bin", "x86", "Debug");
							serviceFileName = Path.Combine(serviceDirectory, serviceToGetFilename);
						}

						if (File.Exists(serviceFileName)) {
							WmiSearchController wmiController = new WmiSearchController(Logging) { SuppressLogging = true };
							// Lists every installed service and returns the Name of the first one
							// whose PathName equals the built file path, ignoring case. Any miss
							// is logged as a warning, any exception is logged as an error, and
							// both fall through to defaultServiceName.
							List<WmiInstance> list = wmiController.ExecuteWmiQuery(@"root\CIMV2", "SELECT * FROM Win32_Service", null);
							foreach (WmiInstance instance in list) {
								var itemPath = instance.Properties["PathName"];
								if (serviceFileName.Equals(itemPath.Value as string, StringComparison.OrdinalIgnoreCase)) {
									return (instance.Properties["Name"].Value as string);
								}
							}
							Logging.TraceWarning("No service with path " + serviceFileName + " found", typeof(Common));
						} else {
							Logging.TraceWarning("No file with path " + serviceFileName + " found", typeof(Common));
						}
					} else {
						Logging.TraceWarning(executingPath + " doesn't have " + dirToCheck, typeof(Common));
					}
				} catch (Exception e) {
					Logging.TraceError(e, typeof(Common));
				}
			}
			return defaultServiceName;
		}

		/// <summary>
		/// Normalized folder is the FEATURE path that was selected. This needs to make sure /DSA is appended if it needs to 
		/// </summary>
		/// <param name="normalizedSelectedFolder"></param>
		/// <returns></returns>
		public static string AddDsaToPathIfNeeded(string normalizedSelectedFolder) {
			// The limit is checked before the suffix is added, so the returned path can be up to
			// four characters longer than DIRECTORY_SIZE_LIMIT.
			if (normalizedSelectedFolder.Length > CrossSolutionCommon.DIRECTORY_SIZE_LIMIT) {
				throw new ArgumentOutOfRangeException("normalizedSelectedFolder");
			}

			// Only a final \DSA segment counts, ignoring case. C:\Apps becomes C:\Apps\DSA and
			// C:\Apps\dsa is returned unchanged. C:\Apps\DSA\, with its trailing separator,
			// becomes C:\Apps\DSA\DSA.
			if (!normalizedSelectedFolder.EndsWith(@"\DSA", StringComparison.OrdinalIgnoreCase)) {
				normalizedSelectedFolder = Path.Combine(normalizedSelectedFolder, DSA_FOLDER_NAME);
			}
			return normalizedSelectedFolder;
		}

		/// <summary>
		/// Copies MSI and EXE installer logs to the common logging directory.
		/// </summary>
		public static void CopySystemInstallerLogs() {
			try {
				CopyInstallerLogsInternal(Path.GetTempPath());
				// Scans the user temp folder and then Windows\SystemTemp. An exception from the
				// first scan skips the second.
				string folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
				var systemTempPath = Path.Combine(folder, "SystemTemp");

				CopyInstallerLogsInternal(systemTempPath);
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// Copies MSI and EXE installer logs to the common logging directory.
		/// </summary>
		public static void CopyInstallerLogs() {
			try {
				CopyInstallerLogsInternal(Path.GetTempPath());
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// Returns the version of MSVC Runtime Debug x64 installed
		/// </summary>
		public static string GetMscvVersion() {
			try {
				// An empty registry value is turned into null, so callers check only for null;
				// lookup failures are logged and also return null.
				string version = Global.Registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\debug\X64", "Version");
				if (string.IsNullOrEmpty(version)) {
					return null;
				}
				return version;
			} catch (Exception ex) {
				Logging.TraceError(ex, typeof(Common));
				return null;
			}
		}

		/// <summary>
		/// Reads the destination directory once, then looks only at files directly inside path, and
		/// returns quietly if the folder cannot be listed. Unsafe files are skipped. Each other
		/// file is offered to CopyMatchingFile, one prefix and extension pair after another, until
		/// a call returns true. An exception on one file does not stop the rest.
		/// </summary>
		private static void CopyInstallerLogsInternal(string path) {
			ISettingsRead controller = new SettingsReadController();
			string installsDirectory = controller.GetDsaInstallsLogDirectory();
			string[] files;

			try {
				files = Directory.GetFiles(path);
			} catch {
				return;
			}

			FileSystemSafetyController fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());

			foreach (string filePath in files) {
				try {
					if (fileSystemSafetyController.IsFileSafe(filePath) != PathSafetyEnum.Safe) {
						continue;
					}

					FileInfo fileInfo = new FileInfo(filePath);


					if (CopyMatchingFile(installsDirectory, fileInfo, "Intel®_Driver_&_Support_Assistant", ".log")) {
						continue;
					}
					if (CopyMatchingFile(installsDirectory, fileInfo, "Microsoft_.NET_Core_Runtime", ".log")) {
						continue;
					}
					if (CopyMatchingFile(installsDirectory, fileInfo, "dd_vcredist_amd64", ".log")) {
						continue;
					}
					if (CopyMatchingFile(installsDirectory, fileInfo, "dd_vcredist_x86", ".log")) {
						continue;
					}
					if (CopyMatchingFile(installsDirectory, fileInfo, "Microsoft .NET Framework", ".html")) { // Example: Microsoft .NET Framework 4.7.2 (enu)_20190108164325429.html
						continue;
					}
					CopyMatchingFile(installsDirectory, fileInfo, "dd_NetFx", ".txt");
				} catch { //NOSONAR
				}
			}
		}

		// This code is based on https://msdn.microsoft.com/en-us/library/hh925568(v=vs.110).aspx for how to check what version of .NET is installed
		private static int? GetDotNetRelease() {
			RegistryKey registryKey = Global.Registry.GetRegistryKey(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Net Framework Setup\NDP\v4\Client", false, false);
			return Global.Registry.GetIntValue(registryKey, "Release");
		}

		/// <summary>
		/// Attempts to copy - with redaction - a matching file.
		/// </summary>
		internal static bool CopyMatchingFile(string installsDirectory, FileInfo fileInfo, string fileNamePrefix, string filenameExtension) {
			// Both tests ignore case. FileInfo.Extension includes the dot, so filenameExtension
			// must be given as ".log", not "log". A non-matching file returns false, so the caller
			// tries the next pair.
			if (!fileInfo.Name.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase)
					|| !filenameExtension.Equals(fileInfo.Extension, StringComparison.OrdinalIgnoreCase)) {
				return false;
			}

			// Each run of characters other than letters, digits, underscore and dot becomes a
			// single underscore. Microsoft .NET Framework 4.7.2 (enu)_1.html becomes
			// Microsoft_.NET_Framework_4.7.2_enu__1.html.
			string newFileName = Regex.Replace(fileInfo.Name, "[^a-zA-Z0-9_.]+", "_");
			string destinationPath = Path.Combine(installsDirectory, newFileName);
			IFileSystemSafety safety = new FileSystemSafetyController(new FileSystemController());
			// If the destination is not judged Safe, nothing is written but true is still
			// returned, which ends the caller's search for this file. An existing destination
			// returns false and the earlier copy stays.
			if (safety.IsFileSafe(destinationPath) == PathSafetyEnum.Safe) {
				// Avoid overwriting files
				if (File.Exists(destinationPath)) {
					return false;
				}

				string content = File.ReadAllText(fileInfo.FullName);
				// Group 1 is the folder name right after \Users\. Every place that name occurs in
				// the text, not only inside paths, becomes XXXX, so C:\Users\someone\AppData turns
				// into C:\Users\XXXX\AppData. The trailing .* runs to the end of the line, so each
				// line yields at most one match.
				string regexPathId = @"(?<!\w)\.*\\Users\\([^\\]*)\\.*(?!\w)"; //Matches  any '\\Users\\xxxx\\'   for any x

				MatchCollection matches = Regex.Matches(content, regexPathId);
				foreach (Match match in matches) {
					if (match.Success && match.Groups != null && match.Groups.Count > 1) {
						content = content.Replace(match.Groups[1].Value, "XXXX");
					}
				}
				File.WriteAllText(destinationPath, content);
			}

			return true;
		}
	}

}
