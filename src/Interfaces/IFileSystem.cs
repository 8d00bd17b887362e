using System.IO;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Interface for the file system functions the safety checks rely on
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Check if a directory exists
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if the directory exists</returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Check if a file exists
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if the file exists</returns>
        bool FileExists(string path);

        /// <summary>
        /// Check if a file is a reparse point (symbolic link or junction)
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if reparse point</returns>
        bool IsFileReparsePoint(string path);

        /// <summary>
        /// Check if a directory is a reparse point (symbolic link, junction or mount point)
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if reparse point</returns>
        bool IsDirectoryReparsePoint(string path);

        /// <summary>
        /// Check if a file has more than one link (hard links)
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if the file has hard links</returns>
        bool FileHasHardLinks(string path);

        /// <summary>
        /// Check if a directory can be opened as a directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if a valid directory handle was obtained</returns>
        bool DirectoryHasValidHandle(string path);

        /// <summary>
        /// Check read access to a directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="error">Null if readable, otherwise the reason</param>
        /// <returns>True if readable</returns>
        bool HasReadAccess(string path, out string error);

        /// <summary>
        /// Check write access to a directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="error">Null if writable, otherwise the reason</param>
        /// <returns>True if writable</returns>
        bool HasWriteAccess(string path, out string error);

        /// <summary>
        /// Check if a directory path is a UNC path (\\server\share)
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if UNC path</returns>
        bool IsDirectoryUnc(string path);

        /// <summary>
        /// Check if a directory path is absolute
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if absolute path</returns>
        bool IsDirectoryAbsolutePath(string path);

        /// <summary>
        /// Check write access to a network share directory
        /// </summary>
        /// <param name="path">Network share directory path</param>
        /// <param name="error">Null if writable, otherwise the reason</param>
        /// <returns>True if a directory can be created in it</returns>
        bool NetworkShareHasWriteAccess(string path, out string error);

        /// <summary>
        /// Get the common application data folder (ProgramData)
        /// </summary>
        /// <returns>Common application data folder path</returns>
        string GetCommonApplicationDataFolder();

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>True if a file was deleted</returns>
        bool FileDelete(string path);

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="fi">File info</param>
        /// <returns>True if a file was deleted</returns>
        bool FileDelete(FileInfo fi);

        /// <summary>
        /// Delete a directory
        /// </summary>
        /// <param name="di">Directory info</param>
        /// <param name="recursive">True to delete its content too</param>
        /// <returns>True if a directory was deleted</returns>
        bool DirectoryDelete(DirectoryInfo di, bool recursive);
    }
}
