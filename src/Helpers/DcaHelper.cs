using System;
using static Intel.DSA.CommonCore.Global;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Helpers {
	/// <summary>
	/// Looks up the DCA executable through its registered COM class and reads the consent flag.
	/// </summary>
	public class DcaHelper {
		public static bool IsDcaAvailable() {
			string path = DcaExecutablePath();
			if (string.IsNullOrWhiteSpace(path)) {
				return false;
			} else {
				// The registry value is tested as a literal file path. A command line with quotes
				// or arguments reads as unavailable.
				return System.IO.File.Exists(path);
			}
		}

		public static string DcaExecutablePath() {
			//This is the COM DLL name for the DCA
			//If this CLSID is changed with DCA, this should be reflected here
			string retVal = null;
			try {
				// Chooses the view by OS bitness, so a 32-bit process on a 64-bit OS still reads
				// the 64-bit view.
				using (RegistryKey user = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)) {
					using (var key = user.OpenSubKey(@"CLSID\{FF0BBA15-4D9C-4C29-BBD9-1B8F3C65B85E}\Shell\Open\Command")) {
						if (key != null) {
							retVal = key.GetValue(null)?.ToString();
						}
					}
				}
			} catch (Exception e) {
				Logging.TraceError(e, typeof(DcaHelper));
			}
			return retVal;
		}

		/// <summary>
		/// Determines if the user opted into DCA for DSA via the DSA UI
		/// </summary>
		/// <returns></returns>
		public static bool DcaOptedIn() {
			try {
				using (RegistryKey user = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)) {
					using (var key = user.OpenSubKey(@"SOFTWARE\Intel\SUR\ICIP")) {
						// Only a DWORD equal to 1 counts. A missing value, a string "1" or a QWORD
						// gives false.
						if (key != null && key.GetValue("Consent") is int consentFlag) {
							return consentFlag == 1;
						}
					}
				}
			} catch (Exception e) {
				Logging.TraceError(e, typeof(DcaHelper));
			}
			return false;
		}
	}
}
