using System;

namespace Intel.DSA.CommonCore.Helpers {
	public static class CommonConstants {
		/// <summary>
		/// The product's settings key under HKEY_LOCAL_MACHINE
		/// </summary>
		public const string IDSA_SETTINGS_KEY = "Software\\Intel\\Driver and Support Assistant";

		/// <summary>
		/// The 64-bit Program Files folder, also when running as a 32-bit process
		/// </summary>
		public static readonly string ProgramFilesDir = Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
	}
}
