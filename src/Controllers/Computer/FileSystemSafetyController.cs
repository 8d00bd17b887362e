using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Exceptions;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Directory = System.IO.Directory;
using DirectorySecurity = System.Security.AccessControl.DirectorySecurity;
using FileInfo = System.IO.FileInfo;
using FileSystemAccessRule = System.Security.AccessControl.FileSystemAccessRule;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// File system safety controller
    /// </summary>
    public class FileSystemSafetyController : IFileSystemSafety
    {
        #region Private Members

        /// <summary>
        /// Logging object
        /// </summary>
        private ILogging _logging;

        /// <summary>
        /// Interface for file system functions
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Local system security identifier
        /// </summary>
        private readonly SecurityIdentifier _localSystemSid = new SecurityIdentifier("S-1-5-18");

        /// <summary>
        /// Local admins security identifier
        /// </summary>
        private readonly SecurityIdentifier _localAdminsSid = new SecurityIdentifier("S-1-5-32-544");

        /// <summary>
        /// Auth users security identifier
        /// </summary>
        private readonly SecurityIdentifier _authUsersSid = new SecurityIdentifier("S-1-5-11");

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor using global logging
        /// </summary>
        public FileSystemSafetyController(IFileSystem fileSystem)
        {
            // The global logger is read once here; a later change to Global.Logging does not reach
            // this instance.
            _fileSystem = fileSystem;
            _logging = CommonCore.Global.Logging;
        }

        /// <summary>
        /// Constructor with provided logging object
        /// </summary>
        public FileSystemSafetyController(IFileSystem fileSystem, ILogging logging)
        {
            _fileSystem = fileSystem;
            _logging = logging;
        }

        #endregion

        #region Methods - Directory And File Safety Checks

        /// <summary>
        /// Check if a file is safe for service usage
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="silentMode">Do not record event log entries or telemetry if true</param>
        /// <returns>PathSafety</returns>
        public PathSafetyEnum IsFileSafe(string path, bool silentMode = false)
        {
            // Thrown before the try, so a null or empty path is an exception, not an Error result.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path cannot be null or empty", "path");
            }

            try
            {
                // Handle bad path
                if (_fileSystem.DirectoryExists(path))
                {
                    // An existing directory at the path is reported before any other check.
                    return PathSafetyEnum.DirectoryPathUsedForFile;
                }

                // Handle bad parent path
                var parentIsSafeEnum = IsDirectorySafe(
                    System.IO.Path.GetDirectoryName(path), silentMode);
                // Only the immediate parent is checked. A root such as C:\ or a bare file name has
                // a null or empty parent, which IsDirectorySafe rejects by throwing; the catch
                // below turns that into Error.
                if (parentIsSafeEnum != PathSafetyEnum.Safe)
                {
                    return parentIsSafeEnum;
                }

                // Handle unsafe file
                if (_fileSystem.FileExists(path))
                {
                    // Do not allow if file is a reparse point (symlink or junction)
                    if (_fileSystem.IsFileReparsePoint(path))
                    {
                        // Reparse points are checked first. FileHasHardLinks then opens the file
                        // and throws if it cannot, which becomes Error.
                        return PathSafetyEnum.FileHasSymLinkOrJunction;
                    }

                    // Do not allow if the file has a hard link
                    if (_fileSystem.FileHasHardLinks(path))
                    {
                        return PathSafetyEnum.HasHardLink;
                    }
                }
            }
            catch (Exception ex)
            {
                // Silent mode suppresses only the trace; the result is still Error.
                if (!silentMode)
                {
                    _logging.TraceError("Failed to check if file " + path + " is safe.", ex, GetType(), "IsFileSafe");
                }

                return PathSafetyEnum.Error;
            }

            // Success here is FileSafe, not Safe. A file that does not exist yet also gets
            // FileSafe once its parent has passed.
            return PathSafetyEnum.FileSafe;
        }

        /// <summary>
        /// Check if a directory is safe for service usage 
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="silentMode">Do not record event log entries or telemetry if true</param>
        /// <returns>PathSafety</returns>
        public PathSafetyEnum IsDirectorySafe(string path, bool silentMode = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path cannot be null or empty", "path");
            }

            try
            {
                // Handle bad path
                if (_fileSystem.FileExists(path))
                {
                    // A file where a directory is expected is reported as such, whatever its own
                    // state.
                    return PathSafetyEnum.FilePathUsedForDirectory;
                }

                // A missing directory is Safe, so callers may go on to create it. Only this path
                // is tested, not its ancestors.
                if (_fileSystem.DirectoryExists(path))
                {
                    // Handle unsafe directory
                    if (_fileSystem.IsDirectoryReparsePoint(path))
                    {
                        return PathSafetyEnum.HasSymLinkOrJunction;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!silentMode)
                {
                    _logging.TraceError("Failed to check if directory " + path + " is safe.", ex, GetType(), "IsDirectorySafe");
                }

                return PathSafetyEnum.Error;
            }

            return PathSafetyEnum.Safe;
        }
        #endregion

        #region Methods - Directories Creation

        /// <summary>
        /// Create or verify DSA directory and sub-directories with valid permissions
        /// </summary>
        /// <param name="dsaDirectory">Path to DSA directory</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid, false if error</returns>
        public bool CreateOrVerifyDsaDirectoriesAndFiles(string dsaDirectory, bool silentMode = false)
        {
            // Create Intel directory in ProgramData and Temp if default DSA directory
            bool dsaDirectoryIsFallback = false;
            // The match is on exact text with case ignored, and the path is not normalized. A
            // different spelling of the same directory takes neither branch and gets no parent
            // checks.
            if (dsaDirectory.Equals(SettingsReadController.DefaultDsaDirectory, StringComparison.OrdinalIgnoreCase))
            {
                string commonAppDataDirectory = _fileSystem.GetCommonApplicationDataFolder();
                // ProgramData is never created here; if it is missing, the whole call fails.
                if (!Directory.Exists(commonAppDataDirectory))
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyMissingDirectoryException("CommonApplicationData"), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                    }

                    return false;
                }

                // A link at ProgramData would redirect everything created below it, so an unsafe
                // result stops the call.
                PathSafetyEnum commonAppDataSafety = IsDirectorySafe(commonAppDataDirectory, silentMode);
                if (commonAppDataSafety != PathSafetyEnum.Safe)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyUnsafeDirectoryException(string.Format("CommonApplicationData: {0}", commonAppDataSafety)), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                    }

                    return false;
                }

                string intelDsaDataDirectory = System.IO.Path.Combine(commonAppDataDirectory,
                    "Intel");
                // Created only when absent and its own path is safe. A file or link already there
                // skips creation and fails the recheck below.
                if (!Directory.Exists(intelDsaDataDirectory) && IsDirectorySafe(intelDsaDataDirectory, silentMode) == PathSafetyEnum.Safe)
                {
                    try
                    {
                        // No security is passed, so Intel takes the rules ProgramData passes down.
                        Directory.CreateDirectory(intelDsaDataDirectory);
                    }
                    catch (Exception ex)
                    {
                        if (!silentMode)
                        {
                            Global.Telemetry.RecordException(new CreateOrVerifyCreateDirectoryFailedException("Intel: " + ex.GetType().Name), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                        }

                        return false;
                    }
                }

                // Rechecked whether it was created now or found, since an existing entry may be a
                // link. The variable is reused for the Intel result.
                commonAppDataSafety = IsDirectorySafe(intelDsaDataDirectory, silentMode);
                if (commonAppDataSafety != PathSafetyEnum.Safe)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyConfirmSafeDirectoryException(string.Format("{0}: {1}", "Intel", commonAppDataSafety)), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                    }

                    return false;
                }
            }
            else if (dsaDirectory.Equals(SettingsReadController.DsaDirectoryFallback, StringComparison.OrdinalIgnoreCase))
            {
                // Use fallback permissions
                dsaDirectoryIsFallback = true;

                // Create Temp directory, which will contain Intel folder
                var tempDirectory = System.IO.Path.Combine(
                    Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Temp");
                // %SystemRoot%\Temp must already exist; it is never created here.
                if (!Directory.Exists(tempDirectory))
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyMissingTempDirectoryException(tempDirectory), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                    }

                    return false;
                }

                PathSafetyEnum tempDirectorySafety = IsDirectorySafe(tempDirectory, silentMode);
                if (tempDirectorySafety != PathSafetyEnum.Safe)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyUnsafeDirectoryException(string.Format("{0}: {1}", "Temp", tempDirectorySafety)), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                    }

                    return false;
                }

                string intelDsaTempDirectory = System.IO.Path.Combine(tempDirectory, "Intel");
                // Same pattern as Intel under ProgramData: create only when absent and safe, then
                // recheck.
                if (!Directory.Exists(intelDsaTempDirectory) && IsDirectorySafe(intelDsaTempDirectory, silentMode) == PathSafetyEnum.Safe)
                {
                    try
                    {
                        Directory.CreateDirectory(intelDsaTempDirectory);
                    }
                    catch (Exception ex)
                    {
                        if (!silentMode)
                        {
                            Global.Telemetry.RecordException(new CreateOrVerifyCreateDirectoryFailedException("Temp: " + ex.GetType().Name), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                        }

                        return false;
                    }
                }

                tempDirectorySafety = IsDirectorySafe(intelDsaTempDirectory, silentMode);
                if (tempDirectorySafety != PathSafetyEnum.Safe)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyConfirmSafeDirectoryException(string.Format("{0}: {1}", "Temp", tempDirectorySafety)), GetType(), false, "CreateOrVerifyDsaDirectoriesAndFiles");
                    }

                    return false;
                }
            }

            // Create DSA main directory
            bool dsaValid = CreateOrVerifyDirectory(
                dsaDirectory,
                "DSA",
                dsaDirectoryIsFallback,
                false,
                CreateLocalSystemDirectory,
                AreLocalSystemPermissionsValid,
                silentMode);
            // Each later directory lives inside this one, so every step stops the call on failure
            // and the steps must stay parent first.
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA data directory
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(dsaDirectory, "Data"),
                "Data",
                dsaDirectoryIsFallback,
                true,
                CreateSafeDirectory,
                AreLocalSystemPermissionsValid,
                silentMode);
            // Data is created with no rules of its own, so all its rules must be inherited (true)
            // and match the Local System set of its parent. Logs and Logs\Service follow the same
            // pattern.
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA downloads directory            
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(dsaDirectory, "Downloads"),
                "Downloads",
                dsaDirectoryIsFallback,
                false,
                CreateAdministratorsDirectory,
                AreAdministratorsPermissionsValid,
                silentMode);
            // Downloads gets its own administrators rules when created, so they are expected to be
            // explicit (false).
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA logs directory
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(dsaDirectory, "Logs"),
                "Logs",
                dsaDirectoryIsFallback,
                true,
                CreateSafeDirectory,
                AreLocalSystemPermissionsValid,
                silentMode);
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA service logs directory
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(dsaDirectory, "Logs", "Service"),
                "Service",
                dsaDirectoryIsFallback,
                true,
                CreateSafeDirectory,
                AreLocalSystemPermissionsValid,
                silentMode);
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA local logs directory
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(dsaDirectory, "Logs", "Local"),
                "Local",
                dsaDirectoryIsFallback,
                false,
                CreateAllAccessDirectory,
                AreAllAccessPermissionsValid,
                silentMode);
            // Local gets one explicit rule for authenticated users. Installs below it inherits
            // that rule, hence true with the same check.
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA local logs sub-sub-directory
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(dsaDirectory, "Logs", "Local", "Installs"),
                "Installs",
                dsaDirectoryIsFallback,
                true,
                CreateAllAccessDirectory,
                AreAllAccessPermissionsValid,
                silentMode);

            return dsaValid;
        }

        /// <summary>
        /// Create or verify downloads directory using secured permissions during installs
        /// </summary>
        /// <param name="downloadsDirectory">Downloads directory path</param>
        /// <returns>True if success, false if error</returns>
        public bool CreateOrVerifyDsaDownloadsDirectory(string downloadsDirectory)
        {
            // Create downloads directory
            bool dsaValid = CreateOrVerifyDirectory(
                downloadsDirectory,
                "DSA",
                false,
                false,
                CreateLocalSystemDirectory,
                AreLocalSystemPermissionsValid,
                false);
            // Never silent. The directory is checked against the Local System rules under the type
            // DSA, and creating it fails if its parent is missing or unsafe.
            if (!dsaValid)
            {
                return false;
            }

            // Create DSA downloads sub-directory
            dsaValid = CreateOrVerifyDirectory(
                System.IO.Path.Combine(downloadsDirectory, "Downloads"),
                "Downloads",
                false,
                false,
                CreateAdministratorsDirectory,
                AreAdministratorsPermissionsValid,
                false);

            return dsaValid;
        }

        /// <summary>
        /// Create or verify DSA directory and sub-directories with valid permissions
        /// </summary>
        /// <param name="readOnlySettings">Settings read controller</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid, false if error</returns>
        public bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead readOnlySettings, bool silentMode = false)
        {
            // The directory from settings decides the branch: the default path, the fallback, or
            // any other path with no parent checks.
            return CreateOrVerifyDsaDirectoriesAndFiles(readOnlySettings.GetDsaDirectory(), silentMode);
        }

        /// <summary>
        /// Create or verify fallback DSA directory and sub-directories with valid permissions
        /// </summary>
        /// <returns>True if valid, false if error</returns>
        public bool CreateOrVerifyFallbackDsaDirectoriesAndFiles()
        {
            // Runs the fallback branch and always records failures.
            return CreateOrVerifyDsaDirectoriesAndFiles(SettingsReadController.DsaDirectoryFallback);
        }

        /// <summary>
        /// Verify DSA directory
        /// </summary>
        /// <param name="dsaDirectory">Path to DSA directory</param>
        /// <param name="directoryType">Directory type</param>
        /// <param name="isFallback">True if the fallback DSA directory</param>
        /// <param name="shouldBeInherited">True if SetAccessRule() 'inherited' value should be true</param>
        /// <returns>True if valid, false if error</returns>
        private bool VerifyDirectory(string dsaDirectory, string directoryType, bool isFallback, bool shouldBeInherited, Func<string, string, bool, bool, bool> checkPermissionsFunc, bool silentMode = false)
        {
            // Check each sub-directory
            if (_fileSystem.DirectoryExists(dsaDirectory))
            {
                PathSafetyEnum safety = IsDirectorySafe(dsaDirectory, silentMode);
                if (safety != PathSafetyEnum.Safe)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new VerifyDirectoryUnsafeDirectoryException(string.Format("{0}: {1}{2}", directoryType, safety, isFallback ? " (Fallback)" : "")), GetType(), false, "VerifyDirectory");
                    }

                    return false;
                }

                bool success = checkPermissionsFunc(dsaDirectory, directoryType, shouldBeInherited, silentMode);
                if (success)
                {
                    return true;
                }
                else if (!silentMode)
                {
                    Global.Telemetry.RecordException(new VerifyDirectoryCheckPermFuncFailedException(directoryType + (isFallback ? " (Fallback)" : "")), GetType(), false, "VerifyDirectory");
                }
            }
            else if (!silentMode)
            {
                Global.Telemetry.RecordException(new VerifyDirectoryMissingDirectoryException(directoryType + (isFallback ? " (Fallback)" : "")), GetType(), false, "VerifyDirectory");
            }

            // A missing directory, an unsafe one and wrong rules are each recorded as a different
            // exception, but all three return false.
            return false;
        }

        #endregion

        #region Methods - Get DirectorySecurity And Inspect

        /// <summary>
        /// Check Local System permissions
        /// </summary>
        /// <param name="directory">Directory</param>
        /// <param name="directoryType">Directory type</param>
        /// <param name="shouldBeInherited">True if SetAccessRule() 'inherited' value should be true</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid</returns>
        private bool AreLocalSystemPermissionsValid(string directory, string directoryType, bool shouldBeInherited, bool silentMode = false)
        {
            // Check rule count
            bool valid;
            AuthorizationRuleCollection accessRules = null;
            try
            {
                var systemDirSecurity = Directory.GetAccessControl(directory);
                // Rules are read as SecurityIdentifier, so IdentityReference.Value is a SID string
                // that compares with the fields whatever the account names are.
                accessRules = systemDirSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                // Explicit and inherited rules are both read and counted. Exactly three are
                // required, so any extra rule fails, even a harmless one.
                valid = accessRules != null && accessRules.Count == 3;
            }
            catch (Exception ex)
            {
                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(string.Format("Can't get access rules for {0} directory: {1}", directoryType, ex), GetType(), "AreLocalSystemPermissionsValid");
                }

                valid = false;
            }

            if (!valid)
            {
                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(directoryType + " directory rules count is incorrect", GetType(), "AreLocalSystemPermissionsValid");
                }

                return false;
            }

            // Every rule must have the expected inheritance state, be Allow, use container and
            // object inheritance with no propagation flags, and match one identity and rights pair
            // exactly. A rule with more rights than listed fails too. .NET adds Synchronize to
            // allow rules, so the expected masks include it although the create methods do not
            // pass it.
            foreach (FileSystemAccessRule ar in accessRules)
            {
                // Check IsInherited
                if (shouldBeInherited != ar.IsInherited)
                {
                    if (!silentMode)
                    {
                        Global.Logging.WriteErrorToEventLog(directoryType + " directory IsInherited value is incorrect", GetType(), "AreLocalSystemPermissionsValid");
                    }

                    return false;
                }

                // Rule details are the same for all
                if (
                    ar.AccessControlType == AccessControlType.Deny ||
                    ar.PropagationFlags != PropagationFlags.None ||
                    ar.InheritanceFlags != (InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit)
                    )
                {
                    if (!silentMode)
                    {
                        Global.Logging.WriteErrorToEventLog(directoryType + " directory rules details are incorrect", GetType(), "AreLocalSystemPermissionsValid");
                    }

                    return false;
                }

                // NT Authority System: Full control
                if (
                    ar.IdentityReference.Value == _localSystemSid.Value &&
                    ar.FileSystemRights == FileSystemRights.FullControl
                    )
                {
                    continue;
                }

                // BuiltIn Administrators: Delete sub-dirs and files, Synchronize
                if (
                    ar.IdentityReference.Value == _localAdminsSid.Value &&
                    ar.FileSystemRights == (FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.Synchronize)
                     )
                {
                    continue;
                }

                // Authenticated users: Read, Read extended attributes, Read attributes, Read permissions, Synchronize
                if (
                    ar.IdentityReference.Value == _authUsersSid.Value &&
                    ar.FileSystemRights == (FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes |
                                            FileSystemRights.ReadPermissions | FileSystemRights.Synchronize)
                     )
                {
                    continue;
                }

                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(string.Format("{0} directory rule ({1}) for security identifier {2} is wrong", directoryType, ar.FileSystemRights, ar.IdentityReference.Value), GetType(), "AreLocalSystemPermissionsValid");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Check Administrators permissions
        /// </summary>
        /// <param name="directory">Directory</param>
        /// <param name="directoryType">Directory type</param>
        /// <param name="shouldBeInherited">True if SetAccessRule() 'inherited' value should be true</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid</returns>
        private bool AreAdministratorsPermissionsValid(string directory, string directoryType, bool shouldBeInherited, bool silentMode = false)
        {
            // Check rule count 
            bool valid;
            AuthorizationRuleCollection accessRules = null;
            try
            {
                var systemDirSecurity = Directory.GetAccessControl(directory);
                accessRules = systemDirSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                // Same three-rule shape as the Local System check; only the Administrators rights
                // differ.
                valid = accessRules != null && accessRules.Count == 3;
            }
            catch (Exception ex)
            {
                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(string.Format("Can't get access rules for {0} directory: {1}", directoryType, ex), GetType(), "AreAdministratorsPermissionsValid");
                }

                valid = false;
            }

            if (!valid)
            {
                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(directoryType + " directory rules count is incorrect", GetType(), "AreAdministratorsPermissionsValid");
                }

                return false;
            }

            foreach (FileSystemAccessRule ar in accessRules)
            {
                // Check IsInherited
                if (shouldBeInherited != ar.IsInherited)
                {
                    if (!silentMode)
                    {
                        Global.Logging.WriteErrorToEventLog(directoryType + " directory IsInherited value is incorrect", GetType(), "AreAdministratorsPermissionsValid");
                    }

                    return false;
                }

                // Rule details are the same for all
                if (
                    ar.AccessControlType == AccessControlType.Deny ||
                    ar.PropagationFlags != PropagationFlags.None ||
                    ar.InheritanceFlags != (InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit)
                    )
                {
                    if (!silentMode)
                    {
                        Global.Logging.WriteErrorToEventLog(directoryType + " directory rules details are incorrect", GetType(), "AreAdministratorsPermissionsValid");
                    }

                    return false;
                }

                // NT Authority System: Full control
                if (
                    ar.IdentityReference.Value == _localSystemSid.Value &&
                    ar.FileSystemRights == FileSystemRights.FullControl
                    )
                {
                    continue;
                }

                // BuiltIn Administrators: Write data, Append data, Write extended attributes, Execute file, Delete sub-directories and files, Write attributes, Synchronize
                if (
                    ar.IdentityReference.Value == _localAdminsSid.Value &&
                    ar.FileSystemRights == (
                        FileSystemRights.WriteData | FileSystemRights.AppendData |
                        FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile |
                        FileSystemRights.DeleteSubdirectoriesAndFiles |
                        FileSystemRights.WriteAttributes | FileSystemRights.Synchronize)
                    )
                {
                    continue;
                }

                // Authenticated users: Read, Read extended attributes, Read attributes, Read permissions, Synchronize
                if (
                    ar.IdentityReference.Value == _authUsersSid.Value &&
                    ar.FileSystemRights == (FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes |
                                            FileSystemRights.ReadPermissions | FileSystemRights.Synchronize)
                     )
                {
                    continue;
                }

                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(string.Format("{0} directory rule ({1}) for security identifier {2} is wrong", directoryType, ar.FileSystemRights, ar.IdentityReference.Value), GetType(), "AreAdministratorsPermissionsValid");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Check All Access permissions
        /// </summary>
        /// <param name="directory">Directory</param>
        /// <param name="directoryType">Directory type</param>
        /// <param name="shouldBeInherited">True if SetAccessRule() 'inherited' value should be true</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid</returns>
        private bool AreAllAccessPermissionsValid(string directory, string directoryType, bool shouldBeInherited, bool silentMode = false)
        {
            // Check rule count 
            bool valid;
            AuthorizationRuleCollection accessRules = null;
            try
            {
                var systemDirSecurity = Directory.GetAccessControl(directory);
                accessRules = systemDirSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                // Exactly one rule is expected: authenticated users with full control.
                valid = accessRules != null && accessRules.Count == 1;
            }
            catch (Exception ex)
            {
                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(string.Format("Can't get access rules for {0} directory: {1}", directoryType, ex), GetType(), "AreAllAccessPermissionsValid");
                }

                valid = false;
            }

            if (!valid)
            {
                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(directoryType + " directory rules count is incorrect", GetType(), "AreAllAccessPermissionsValid");
                }

                return false;
            }

            foreach (FileSystemAccessRule ar in accessRules)
            {
                // Check IsInherited
                if (shouldBeInherited != ar.IsInherited)
                {
                    if (!silentMode)
                    {
                        Global.Logging.WriteErrorToEventLog(directoryType + " directory IsInherited value is incorrect", GetType(), "AreAllAccessPermissionsValid");
                    }

                    return false;
                }

                // Rule details are the same for all
                if (
                    ar.AccessControlType == AccessControlType.Deny ||
                    ar.PropagationFlags != PropagationFlags.None ||
                    ar.InheritanceFlags != (InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit)
                    )
                {
                    if (!silentMode)
                    {
                        Global.Logging.WriteErrorToEventLog(directoryType + " directory rules details are incorrect", GetType(), "AreAllAccessPermissionsValid");
                    }

                    return false;
                }

                // Authenticated users: Full control
                if (
                    ar.IdentityReference.Value == _authUsersSid.Value &&
                    ar.FileSystemRights == FileSystemRights.FullControl
                    )
                {
                    continue;
                }

                if (!silentMode)
                {
                    Global.Logging.WriteErrorToEventLog(string.Format("{0} directory rule ({1}) for security identifier {2} is wrong", directoryType, ar.FileSystemRights, ar.IdentityReference.Value), GetType(), "AreAllAccessPermissionsValid");
                }

                return false;
            }

            return true;
        }

        #endregion

        #region Methods - Get DirectorySecurity And Create

        /// <summary>
        /// Create Local System directory
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory within root</param>
        /// <returns></returns>
        public bool CreateLocalSystemDirectory(string rootDirectory, string directory)
        {
            // Generate Local System directory security
            DirectorySecurity dirSecurity = new DirectorySecurity();
            // FullControl already includes Synchronize, so this rule is checked as plain
            // FullControl.
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _localSystemSid,    // NT Authority System
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _localAdminsSid,    // BuiltIn Administrators
                FileSystemRights.DeleteSubdirectoriesAndFiles,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            // Read is ReadData, ReadExtendedAttributes, ReadAttributes and ReadPermissions. With
            // the Synchronize that .NET adds, it equals the mask the checks expect.
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _authUsersSid,      // Authenticated Users
                FileSystemRights.Read,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            try
            {
                return CreateSafeDirectoryWithAccessRules(rootDirectory, directory, dirSecurity);
            }
            catch
            {
                // Any exception counts as failure, and the caller records it only as a generic
                // create failure.
                return false;
            }
        }

        /// <summary>
        /// Create All Access directory
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory within root</param>
        /// <returns></returns>
        public bool CreateAllAccessDirectory(string rootDirectory, string directory)
        {
            // Generate Authenticated Users directory security
            DirectorySecurity dirSecurity = new DirectorySecurity();
            // The single rule that AreAllAccessPermissionsValid expects.
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _authUsersSid,      // Authenticated Users
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            try
            {
                return CreateSafeDirectoryWithAccessRules(rootDirectory, directory, dirSecurity);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if a directory can be safely navigated using write operations and reads
        /// </summary>
        /// <param name="directory">Directory path</param>
        /// <param name="error">Returns errors in write access validation in case of a classification of dangerous</param>
        /// <returns>True if has valid handle, false if dangerous</returns>
        public bool IsValidDirectoryWriteAccess(string directory, out string error)
        {
            // The path must be absolute before any file system call, so a relative path never
            // resolves against the current directory.
            try
            {
                // Check for absolute path
                if (!_fileSystem.IsDirectoryAbsolutePath(directory))
                {
                    error = "Not valid directory because not absolute path";
                    return false;
                }

                // Check for symlinks, junctions and mount points
                PathSafetyEnum safety = IsDirectorySafe(directory, false);
                if (safety != PathSafetyEnum.Safe)
                {
                    error = string.Format(
                        "Not valid directory because not safe: {0}", safety);
                    return false;
                }

                // Validate write access
                bool okay;
                // Network shares skip the handle check and are tested by creating a directory
                // instead of a file.
                if (_fileSystem.IsDirectoryUnc(directory))
                {
                    // Validate network share write access
                    okay = _fileSystem.NetworkShareHasWriteAccess(directory, out error);
                    if (!okay)
                    {
                        error = "Not valid directory because cannot create directory on network share: " + error;
                    }

                    return okay;
                }

                // Opens the path itself, so a link or a non-directory fails here.
                if (!_fileSystem.DirectoryHasValidHandle(directory))
                {
                    error = "Not valid directory because invalid directory handle";
                    return false;
                }

                // Write permission and write attribute validation
                okay = _fileSystem.HasWriteAccess(directory, out error);
                // error is tested instead of okay because HasWriteAccess can return true with
                // error set when the test file could not be deleted; the true result is kept.
                if (error != null)
                {
                    error = "Not valid write access directory because no write or full control permissions: " + error;
                }

                return okay;
            }
            catch (Exception ex)
            {
                error = "IsValidDirectoryWriteAccess exception (" + ex.Message + ")";
                return false;
            }
        }

        /// <summary>
        /// Check if a directory can be safely navigated using read operations
        /// </summary>
        /// <param name="directory">Directory path</param>
        /// <param name="error">Returns error if read access not valid or invalid handle</param>
        /// <returns>True if has valid handle and read access, false if dangerous</returns>
        public bool IsValidDirectoryReadAccess(string directory, out string error)
        {
            error = null;
            try
            {
                // Check for absolute path
                if (!_fileSystem.IsDirectoryAbsolutePath(directory))
                {
                    error = "not absolute path";
                    return false;
                }

                // Check for symlinks, junctions and mount points
                PathSafetyEnum safety = IsDirectorySafe(directory, false);
                if (safety != PathSafetyEnum.Safe)
                {
                    error = string.Format("not safe ({0})", safety);
                    return false;
                }

                // Skip unc validation
                if (_fileSystem.IsDirectoryUnc(directory))
                {
                    // UNC paths are accepted without a read test.
                    return true;
                }

                if (!_fileSystem.DirectoryHasValidHandle(directory))
                {
                    error = "invalid directory handle";
                    return false;
                }

                // Read permission validation
                bool okay = _fileSystem.HasReadAccess(directory, out error);
                // HasReadAccess sets error exactly when it returns false.
                if (!okay || error != null)
                {
                    error = "no read permission: " + error;
                }

                return okay;
            }
            catch (Exception ex)
            {
                error = "exception (" + ex.Message + ")";
                return false;
            }
        }

        /// <summary>
        /// Validate that file is safe before deleting. An exception will be thrown if not safe.
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>True if deleted</returns>
        public bool SafeFileDelete(string path)
        {
            // IsFileSafe runs non-silent. A missing file with a safe parent is FileSafe, and
            // FileDelete then returns false.
            var safety = IsFileSafe(path);
            if (safety != PathSafetyEnum.FileSafe)
            {
                // The exception text is the enum name, e.g. HasHardLink.
                throw new FileNotSafeException(safety.ToString());
            }

            return _fileSystem.FileDelete(path);
        }

        /// <summary>
        /// Validate that file is safe before deleting. An exception will be thrown if not safe.
        /// </summary>
        /// <param name="fi">File info</param>
        /// <returns>True if deleted</returns>
        public bool SafeFileDelete(FileInfo fi)
        {
            var safety = IsFileSafe(fi.FullName);
            if (safety != PathSafetyEnum.FileSafe)
            {
                throw new FileNotSafeException(safety.ToString());
            }

            return _fileSystem.FileDelete(fi);
        }


        /// <summary>
        /// Validate that directory is safe before deleting. An exception will be thrown if not safe.
        /// </summary>
        /// <param name="di">Directory info</param>
        /// <param name="recursive">True if recursive</param>
        /// <returns>True if deleted</returns>
        public bool SafeDirectoryDelete(System.IO.DirectoryInfo di, bool recursive)
        {
            // Only the directory path itself is checked; unlike files, its parent is not.
            var safety = IsDirectorySafe(di.FullName);
            if (safety != PathSafetyEnum.Safe)
            {
                throw new DirectoryNotSafeException(safety.ToString());
            }

            return _fileSystem.DirectoryDelete(di, recursive);
        }

        /// <summary>
        /// Create Administrators directory
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory within root</param>
        /// <returns></returns>
        private bool CreateAdministratorsDirectory(string rootDirectory, string directory)
        {
            // Generate Administrators directory security
            DirectorySecurity dirSecurity = new DirectorySecurity();
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _localSystemSid,        // NT Authority System
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            // These rights plus the Synchronize that .NET adds make up the mask
            // AreAdministratorsPermissionsValid expects.
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _localAdminsSid,        // BuiltIn Administrators
                FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            dirSecurity.AddAccessRule(new FileSystemAccessRule(
                _authUsersSid,          // Authenticated Users
                FileSystemRights.Read,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            try
            {
                return CreateSafeDirectoryWithAccessRules(rootDirectory, directory, dirSecurity);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Create or verify DSA or temp DSA sub-directory and check permissions
        /// </summary>
        /// <param name="dsaDirectory">Path to DSA directory</param>
        /// <param name="directoryType">Sub-directory type</param>
        /// <param name="isFallback">True if the parent root directory is the fallback DSA directory</param>
        /// <param name="shouldBeInherited">True if SetAccessRule() 'inherited' value should be true</param>
        /// <param name="createDirectoryFunc">Function to create directory</param>
        /// <param name="silentMode">Do not create event log entries or telemetry if true</param>
        /// <returns>True if valid, false if error</returns>
        private bool CreateOrVerifyDirectory(
            string dsaDirectory,
            string directoryType,
            bool isFallback,
            bool shouldBeInherited,
            Func<string, string, bool> createDirectoryFunc,
            Func<string, string, bool, bool, bool> checkPermissionsFunc, bool silentMode = false)
        {
            // Create and verify sub-directory
            if (_fileSystem.DirectoryExists(dsaDirectory))
            {
                // An existing directory is verified but never repaired; wrong rules return false.
                PathSafetyEnum safety = IsDirectorySafe(dsaDirectory, silentMode);
                if (safety != PathSafetyEnum.Safe)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyUnsafeDirectoryException(string.Format("{0}: {1}{2}", directoryType, safety, isFallback ? " (Fallback)" : "")), GetType(), false, "CreateOrVerifyDirectory");
                    }

                    return false;
                }

                // The permission check writes its own detailed event log entries; this adds
                // telemetry and a generic entry.
                bool valid = checkPermissionsFunc(dsaDirectory, directoryType, shouldBeInherited, silentMode);
                if (valid)
                {
                    return true;
                }
                else if (!silentMode)
                {
                    Global.Telemetry.RecordException(new CreateOrVerifyUnsafeTreeException(directoryType + (isFallback ? " (Fallback)" : "")), GetType(), false, "CreateOrVerifyDirectory");
                    Global.Logging.WriteErrorToEventLog(directoryType + " directory is invalid", GetType(), "CreateOrVerifyDirectory");
                }
            }
            else
            {
                // Create sub-directory
                string[] directories = SplitDirectoryPath(dsaDirectory);
                // Splits on the platform separator only and drops empties: C:\A\B gives [C:, A,
                // B]. C:\ gives [C:] and is rejected, as is C:/A/B, which does not split.
                if (directories.Length < 2)
                {
                    if (!silentMode)
                    {
                        Global.Telemetry.RecordException(new CreateOrVerifyInvalidPathLengthException(), GetType(), false, "CreateOrVerifyDirectory");
                    }

                    return false;
                }

                // The trailing separator is trimmed so that C:\A\B\ yields the parent C:\A and not
                // C:\A\B.
                string rootDir = System.IO.Path.GetDirectoryName(dsaDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar));

                // Create and verify DSA directory
                if (createDirectoryFunc(rootDir, directories.Last()))
                {
                    // The create functions return true whenever the new path is safe, and a
                    // missing directory counts as safe, so existence and rules are checked again.
                    return VerifyDirectory(dsaDirectory, directoryType, isFallback, shouldBeInherited, checkPermissionsFunc, silentMode);
                }

                if (!silentMode)
                {
                    Global.Telemetry.RecordException(new CreateOrVerifyCreateFuncFailedException(directoryType + (isFallback ? " (Fallback)" : "")), GetType(), false, "CreateOrVerifyDirectory");
                    Global.Logging.WriteErrorToEventLog("Failed to create " + directoryType + " directory with correct permissions", GetType(), "CreateOrVerifyDirectory");
                }
            }

            return false;
        }

        /// <summary>
        /// Split a directory path into multiple sub-directories
        /// </summary>
        /// <param name="directory">Directory path</param>
        /// <returns>Directories</returns>
        private string[] SplitDirectoryPath(string directory)
        {
            return directory.Split(new[] { System.IO.Path.DirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Create a directory if root and new directory are safe
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory to create within root directory</param>
        /// <returns>True if probably created, false if error</returns>
        private bool CreateSafeDirectory(string rootDirectory, string directory)
        {
            // No security is passed, so the directory takes the rules its parent passes down.
            return CreateSafeDirectoryWithAccessRules(rootDirectory, directory, null);
        }

        /// <summary>
        /// Create a directory if root and new directory are safe with access rules
        /// </summary>
        /// <param name="rootDirectory">Path to root directory</param>
        /// <param name="directory">Directory to create within root directory</param>
        /// <param name="securityRules">Security rules</param>
        /// <returns>True if probably created, false if error</returns>
        private bool CreateSafeDirectoryWithAccessRules(string rootDirectory, string directory, DirectorySecurity securityRules)
        {
            // Do not create if the root does not already exist
            if (!_fileSystem.DirectoryExists(rootDirectory))
            {
                // Missing ancestors are never created here, so each level of the tree is made by
                // its own step with its own rules.
                return false;
            }

            // Do not create if root not safe
            if (IsDirectorySafe(rootDirectory, false) != PathSafetyEnum.Safe)
            {
                return false;
            }

            // Create new directory
            string newDirectory = System.IO.Path.Combine(rootDirectory, directory);
            // Safety is checked before creating. An existing directory is left as it is and keeps
            // its rules; only the final check decides.
            if (IsDirectorySafe(newDirectory, false) == PathSafetyEnum.Safe &&
                !_fileSystem.DirectoryExists(newDirectory))
            {
                if (securityRules == null)
                {
                    Directory.CreateDirectory(newDirectory);
                }
                else
                {
                    // These rules apply only to a directory created by this call.
                    Directory.CreateDirectory(newDirectory, securityRules);
                }
            }

            // Validate newly created directory
            return IsDirectorySafe(newDirectory, false) == PathSafetyEnum.Safe;
        }


        #endregion
    }
}
