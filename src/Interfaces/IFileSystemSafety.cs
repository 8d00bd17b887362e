using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Interface for file system safety checks and safe directory creation
    /// </summary>
    public interface IFileSystemSafety
    {
        /// <summary>
        /// Check if a file is safe for service usage
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="silentMode">Do not record event log entries or telemetry if true</param>
        /// <returns>PathSafety</returns>
        PathSafetyEnum IsFileSafe(string path, bool silentMode = false);

        /// <summary>
        /// Check if a directory is safe for service usage
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="silentMode">Do not record event log entries or telemetry if true</param>
        /// <returns>PathSafety</returns>
        PathSafetyEnum IsDirectorySafe(string path, bool silentMode = false);

        /// <summary>
        /// Create or verify DSA directory and sub-directories with valid permissions
        /// </summary>
        /// <param name="readOnlySettings">Settings read controller</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid, false if error</returns>
        bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead readOnlySettings, bool silentMode = false);

        /// <summary>
        /// Validate that file is safe before deleting. An exception will be thrown if not safe.
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>True if deleted</returns>
        bool SafeFileDelete(string path);

        /// <summary>
        /// Create Local System directory
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory within root</param>
        /// <returns>True if created and safe</returns>
        bool CreateLocalSystemDirectory(string rootDirectory, string directory);

        /// <summary>
        /// Create All Access directory
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory within root</param>
        /// <returns>True if created and safe</returns>
        bool CreateAllAccessDirectory(string rootDirectory, string directory);
    }
}
