using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Interop;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// File system functions used by the file system safety checks
    /// </summary>
    public class FileSystemController : IFileSystem
    {
        #region Methods - Existence And Reparse Points

        /// <summary>
        /// Check if a directory exists
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if the directory exists</returns>
        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Check if a file exists
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if the file exists</returns>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Check if a file is a reparse point (symbolic link or junction)
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if reparse point</returns>
        public bool IsFileReparsePoint(string path)
        {
            // FileInfo does not follow a link, so this is the attribute of the path itself.
            // IsFileSafe calls this only after FileExists returned true.
            return (new FileInfo(path).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        /// <summary>
        /// Check if a directory is a reparse point (symbolic link, junction or mount point)
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if reparse point</returns>
        public bool IsDirectoryReparsePoint(string path)
        {
            return (new DirectoryInfo(path).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        #endregion

        #region Methods - Handles

        /// <summary>
        /// Check if a file has more than one link (hard links).
        /// An exception is thrown if the file cannot be opened.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if the file has hard links</returns>
        public bool FileHasHardLinks(string path)
        {
            // Only attribute access is requested, so the open does not need permission to read the
            // file's data.
            if (!TryGetFileInformation(path, Kernel32Wrapper.FILE_READ_ATTRIBUTES, out Kernel32Wrapper.BY_HANDLE_FILE_INFORMATION info))
            {
                // Throwing instead of returning false keeps a file that cannot be opened from
                // passing as having one link; IsFileSafe turns the exception into Error.
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot get file information of " + path);
            }

            // A plain file has one link; 2 or more means the same data can be reached under
            // another name.
            return info.nNumberOfLinks > 1;
        }

        /// <summary>
        /// Check if a directory can be opened as a directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if a valid directory handle was obtained</returns>
        public bool DirectoryHasValidHandle(string path)
        {
            // A directory, not a link to one
            return TryGetFileInformation(path, Kernel32Wrapper.GENERIC_READ, out Kernel32Wrapper.BY_HANDLE_FILE_INFORMATION info) &&
                   (info.dwFileAttributes & Kernel32Wrapper.FILE_ATTRIBUTE_DIRECTORY) != 0 &&
                   (info.dwFileAttributes & Kernel32Wrapper.FILE_ATTRIBUTE_REPARSE_POINT) == 0;
        }

        /// <summary>
        /// Opens the path itself (a file, a directory, or a link, not its target) and reads its information
        /// </summary>
        private static bool TryGetFileInformation(string path, uint desiredAccess, out Kernel32Wrapper.BY_HANDLE_FILE_INFORMATION info)
        {
            info = default;
            // FILE_FLAG_BACKUP_SEMANTICS lets CreateFile open directories, and
            // FILE_FLAG_OPEN_REPARSE_POINT opens a link itself rather than its target. Sharing
            // every mode keeps the open from failing on files that others hold open.
            IntPtr handle = Kernel32Wrapper.CreateFile(
                path,
                desiredAccess,
                Kernel32Wrapper.FILE_SHARE_READ | Kernel32Wrapper.FILE_SHARE_WRITE | Kernel32Wrapper.FILE_SHARE_DELETE,
                IntPtr.Zero,
                Kernel32Wrapper.OPEN_EXISTING,
                Kernel32Wrapper.FILE_FLAG_BACKUP_SEMANTICS | Kernel32Wrapper.FILE_FLAG_OPEN_REPARSE_POINT,
                IntPtr.Zero);
            // On failure info stays default and there is no handle to close.
            if (handle == Intel.DSA.CommonCore.Helpers.Common.INVALID_HANDLE_VALUE)
            {
                return false;
            }

            try
            {
                return Kernel32Wrapper.GetFileInformationByHandle(handle, out info);
            }
            finally
            {
                // Closed in finally so the handle is released whether GetFileInformationByHandle
                // succeeds, fails or throws.
                Kernel32Wrapper.CloseHandle(handle);
            }
        }

        #endregion

        #region Methods - Access

        /// <summary>
        /// Check read access to a directory by listing it
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="error">Null if readable, otherwise the reason</param>
        /// <returns>True if readable</returns>
        public bool HasReadAccess(string path, out string error)
        {
            error = null;
            try
            {
                using (var entries = Directory.EnumerateFileSystemEntries(path).GetEnumerator())
                {
                    // Enumeration is lazy, so one MoveNext is needed to actually open the
                    // directory. An empty directory still counts as readable.
                    entries.MoveNext();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Check write access to a directory by creating and deleting a file in it
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="error">Null if writable, otherwise the reason</param>
        /// <returns>True if writable</returns>
        public bool HasWriteAccess(string path, out string error)
        {
            error = null;
            // A GUID in N format (32 hex digits) keeps concurrent checks from colliding. CreateNew
            // fails rather than overwrite a file already there.
            string testFile = Path.Combine(path, "dsa-write-test-" + Guid.NewGuid().ToString("N") + ".tmp");
            bool created = false;
            try
            {
                using (var stream = new FileStream(testFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    // Set only once the file exists, so the finally block never deletes a file
                    // this call did not create.
                    created = true;
                    // One byte is written so that writing data is tested, not only creating the
                    // file.
                    stream.WriteByte(0);
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            finally
            {
                if (created)
                {
                    try
                    {
                        File.Delete(testFile);
                    }
                    catch (Exception ex)
                    {
                        // A failed delete leaves the return value true but sets error, unless an
                        // error is already set. Callers that test error see it.
                        error = error ?? "Cannot delete " + testFile + ": " + ex.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Check write access to a network share directory by creating and deleting a directory in it
        /// </summary>
        /// <param name="path">Network share directory path</param>
        /// <param name="error">Null if writable, otherwise the reason</param>
        /// <returns>True if a directory can be created in it</returns>
        public bool NetworkShareHasWriteAccess(string path, out string error)
        {
            error = null;
            string testDirectory = Path.Combine(path, "dsa-write-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                // CreateDirectory also succeeds when the directory already exists; the GUID name
                // makes that unlikely. Delete without recursion removes only an empty directory.
                Directory.CreateDirectory(testDirectory);
                Directory.Delete(testDirectory);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        #endregion

        #region Methods - Path Text

        /// <summary>
        /// Check if a directory path is a UNC path (\\server\share, or \\?\UNC\server\share)
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if UNC path</returns>
        public bool IsDirectoryUnc(string path)
        {
            // Both leading characters must be separators, of either kind, e.g. \\srv or //srv.
            if (string.IsNullOrEmpty(path) || path.Length < 2 || !IsSeparator(path[0]) || !IsSeparator(path[1]))
            {
                return false;
            }

            string rest;
            if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix \\?\UNC\ is 8 characters, so \\?\UNC\srv\share leaves srv\share.
                rest = path.Substring(8);
            }
            else if (path.Length > 2 && (path[2] == '?' || path[2] == '.') && (path.Length == 3 || IsSeparator(path[3])))
            {
                // Local device or long path (\\?\C:\..., \\.\device)
                return false;
            }
            else
            {
                // \\srv\share\dir leaves srv\share\dir.
                rest = path.Substring(2);
            }

            // Server and share names are both required
            string[] parts = rest.Split(new[] { '\\', '/' }, StringSplitOptions.None);
            // srv\share splits into [srv, share] and passes; srv alone, or srv\ with an empty
            // share, fails.
            return parts.Length >= 2 && parts[0].Length > 0 && parts[1].Length > 0;
        }

        /// <summary>
        /// Check if a directory path is absolute: a UNC path, a drive letter followed by a separator,
        /// or, where the file system root is "/", a path starting with it
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if absolute path</returns>
        public bool IsDirectoryAbsolutePath(string path)
        {
            // Rejecting empty and whitespace-only text first also keeps the path[0] read below in
            // range.
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            if (IsDirectoryUnc(path))
            {
                return true;
            }

            char drive = char.ToUpperInvariant(path[0]);
            // C:\x and c:/x pass; the drive-relative C:x and a bare C: fail.
            if (path.Length >= 3 && drive >= 'A' && drive <= 'Z' && path[1] == ':' && IsSeparator(path[2]))
            {
                return true;
            }

            // On Windows the separator is '\', so a path such as /x is never absolute there.
            return Path.DirectorySeparatorChar == '/' && path[0] == '/';
        }

        /// <summary>
        /// Check if a character is a directory separator
        /// </summary>
        private static bool IsSeparator(char c)
        {
            return c == '\\' || c == '/';
        }

        #endregion

        #region Methods - Folders And Deletion

        /// <summary>
        /// Get the common application data folder (ProgramData)
        /// </summary>
        /// <returns>Common application data folder path</returns>
        public string GetCommonApplicationDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if a file was deleted, false if there was none</returns>
        public bool FileDelete(string path)
        {
            return FileDelete(new FileInfo(path));
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="fi">File info</param>
        /// <returns>True if a file was deleted, false if there was none</returns>
        public bool FileDelete(FileInfo fi)
        {
            // FileInfo caches its state, so it is refreshed before Exists is read. A missing file
            // returns false rather than throwing.
            fi.Refresh();
            if (!fi.Exists)
            {
                return false;
            }

            fi.Delete();
            fi.Refresh();
            // Read again after Delete, so true means the file is actually gone.
            return !fi.Exists;
        }

        /// <summary>
        /// Delete a directory
        /// </summary>
        /// <param name="di">Directory info</param>
        /// <param name="recursive">True to delete its content too</param>
        /// <returns>True if a directory was deleted, false if there was none</returns>
        public bool DirectoryDelete(DirectoryInfo di, bool recursive)
        {
            di.Refresh();
            if (!di.Exists)
            {
                return false;
            }

            // Without recursive, Delete throws on a non-empty directory.
            di.Delete(recursive);
            di.Refresh();
            return !di.Exists;
        }

        #endregion
    }
}
