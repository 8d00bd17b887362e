/*
 * Checks the path-safety controller against real files, folders and links made in folders from
 * NewFolder. Each test builds a small layout, then asserts the verdict, exception or error text
 * the controller gives for it, and, for refused deletes, that the files are still there. Links are
 * made by running the ln command, so the symbolic and hard links are real file-system links. The
 * last test checks the shell property writer instead: by the properties file it leaves beside the
 * target, and by the lines it writes to a log for failed calls.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interop;
using Intel.DSA.CommonCore.Models.Exceptions;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CommonCoreTests
{
    public class FileSystemTests : TestEnvironment
    {
        /// <summary>
        /// Built over a plain FileSystemController with NoLogging, so the verdicts come from the
        /// file system alone. xUnit creates a new instance of the test class for each test, so each
        /// test gets its own controller.
        /// </summary>
        private readonly FileSystemSafetyController _safety = new FileSystemSafetyController(new FileSystemController(), new NoLogging());

        /// <summary>
        /// Makes a link named link inside a new folder by running ln. With symbolic false it makes
        /// a hard link, a second name for the same file data. The paths are quoted so that spaces
        /// survive. WaitForExit makes sure the link exists before the caller uses it. Example:
        /// Link(file, true) runs ln -s "file" "newfolder/link".
        /// </summary>
        private static string Link(string target, bool symbolic)
        {
            string link = Path.Combine(NewFolder(), "link");
            Process.Start("ln", (symbolic ? "-s " : "") + $"\"{target}\" \"{link}\"").WaitForExit();
            return link;
        }

        /// <summary>
        /// Writes a file with fixed text and returns its full path. The name defaults to file.txt.
        /// </summary>
        private static string NewFile(string folder, string name = "file.txt")
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, "content");
            return file;
        }

        [Fact]
        public void Safety_OfFilesAndDirectories()
        {
            string folder = NewFolder();
            string file = NewFile(folder);
            string linkedFolder = Link(NewFolder(), true);

            Assert.Equal(PathSafetyEnum.Safe, _safety.IsFileSafe(file));
            // A file that does not exist yet is still judged Safe by where it would be. The same
            // holds for a missing directory in IsDirectorySafe.
            Assert.Equal(PathSafetyEnum.Safe, _safety.IsFileSafe(Path.Combine(folder, "missing.txt")));
            // Each check refuses the other kind: a folder given to IsFileSafe here, and a file
            // given to IsDirectorySafe further down.
            Assert.Equal(PathSafetyEnum.DirectoryPathUsedForFile, _safety.IsFileSafe(folder));
            // A symbolic link to the file itself gives FileHasSymLinkOrJunction. This is a
            // separate verdict from HasSymLinkOrJunction, which a link in the folder part of the
            // path gives.
            Assert.Equal(PathSafetyEnum.FileHasSymLinkOrJunction, _safety.IsFileSafe(Link(file, true)));
            // Link(..., false) gives the new file a second name, so the check finds more than one
            // link to it.
            Assert.Equal(PathSafetyEnum.HasHardLink, _safety.IsFileSafe(Link(NewFile(NewFolder()), false)));
            // No file.txt exists here, because the linked folder's target is empty. The verdict
            // therefore comes from the symbolic link in the folder part of the path, while a
            // missing file under a plain folder was Safe.
            Assert.Equal(PathSafetyEnum.HasSymLinkOrJunction, _safety.IsFileSafe(Path.Combine(linkedFolder, "file.txt")));
            // Empty input throws ArgumentException rather than giving a verdict, as null does for
            // IsDirectorySafe.
            Assert.Throws<ArgumentException>(() => _safety.IsFileSafe(""));

            Assert.Equal(PathSafetyEnum.Safe, _safety.IsDirectorySafe(folder));
            Assert.Equal(PathSafetyEnum.Safe, _safety.IsDirectorySafe(Path.Combine(folder, "missing")));
            Assert.Equal(PathSafetyEnum.FilePathUsedForDirectory, _safety.IsDirectorySafe(file));
            Assert.Equal(PathSafetyEnum.HasSymLinkOrJunction, _safety.IsDirectorySafe(linkedFolder));
            Assert.Throws<ArgumentException>(() => _safety.IsDirectorySafe(null));
        }

        [Fact]
        public void Safety_DeletesRefuseUnsafePaths()
        {
            string file = NewFile(NewFolder());
            Assert.True(_safety.SafeFileDelete(file));
            Assert.False(File.Exists(file));

            string hardLinked = NewFile(NewFolder());
            // The link's own path is not needed; making it only gives hardLinked a second name.
            Link(hardLinked, false);
            // Both the path overload and the FileInfo overload throw FileNotSafeException rather
            // than returning false, and the file is left in place.
            Assert.Throws<FileNotSafeException>(() => _safety.SafeFileDelete(hardLinked));
            Assert.Throws<FileNotSafeException>(() => _safety.SafeFileDelete(new FileInfo(hardLinked)));
            Assert.True(File.Exists(hardLinked));

            string folder = NewFolder();
            NewFile(folder);
            // With the recursive flag true, a folder that still holds a file is removed whole.
            Assert.True(_safety.SafeDirectoryDelete(new DirectoryInfo(folder), true));
            Assert.False(Directory.Exists(folder));

            string target = NewFolder();
            NewFile(target);
            // Deleting through a symbolic link to a folder throws DirectoryNotSafeException, and
            // the target's file is untouched afterwards.
            Assert.Throws<DirectoryNotSafeException>(() => _safety.SafeDirectoryDelete(new DirectoryInfo(Link(target, true)), true));
            Assert.True(File.Exists(Path.Combine(target, "file.txt")));
        }

        [Fact]
        public void Safety_DirectoryReadAndWriteAccess()
        {
            string folder = NewFolder();
            // Success gives true and leaves error null.
            Assert.True(_safety.IsValidDirectoryReadAccess(folder, out string error));
            Assert.Null(error);
            Assert.True(_safety.IsValidDirectoryWriteAccess(folder, out error));
            Assert.Null(error);
            // After the write check the folder is still empty, so the check leaves nothing behind
            // in it.
            Assert.Empty(Directory.GetFileSystemEntries(folder));

            // Failures give false and a reason. The read check gives bare texts, while the write
            // check puts Not valid directory because ahead of its own. The same missing folder
            // therefore yields two different strings.
            Assert.False(_safety.IsValidDirectoryReadAccess("relative/folder", out error));
            Assert.Equal("not absolute path", error);
            Assert.False(_safety.IsValidDirectoryWriteAccess(Link(folder, true), out error));
            Assert.StartsWith("Not valid directory because not safe: ", error);
            Assert.False(_safety.IsValidDirectoryReadAccess(Path.Combine(folder, "missing"), out error));
            Assert.Equal("invalid directory handle", error);
            Assert.False(_safety.IsValidDirectoryWriteAccess(Path.Combine(folder, "missing"), out error));
            Assert.Equal("Not valid directory because invalid directory handle", error);
        }

        [Fact]
        public void Safety_CreatesDirectoriesOnlyUnderSafeRoots()
        {
            string root = NewFolder();
            // Both creators take a parent and a child name, create the child under the parent, and
            // return true.
            Assert.True(_safety.CreateLocalSystemDirectory(root, "System"));
            Assert.True(Directory.Exists(Path.Combine(root, "System")));
            Assert.True(_safety.CreateAllAccessDirectory(root, "Shared"));
            Assert.True(Directory.Exists(Path.Combine(root, "Shared")));
            _safety.CreateOrVerifyDsaDownloadsDirectory(Path.Combine(root, "DSA")); // its ACL check fails under Mono
            Assert.True(Directory.Exists(Path.Combine(root, "DSA")));

            // Creation gives false rather than throwing in three cases: a missing parent, a parent
            // that is a symbolic link, and a child name already taken by a file.
            Assert.False(_safety.CreateAllAccessDirectory(Path.Combine(root, "missing"), "Shared"));
            Assert.False(_safety.CreateLocalSystemDirectory(Link(NewFolder(), true), "System"));
            NewFile(root, "taken");
            Assert.False(_safety.CreateAllAccessDirectory(root, "taken"));
        }

        [Fact]
        public void PropSys_SetsAFilePropertyThroughTheShell()
        {
            string folder = NewFolder();
            var logging = new LoggingController(false);
            logging.Initialize(folder, "PropSys.log", false, false);
            // A real LoggingController is put in Global.Logging before the property calls, so that
            // their failure messages end up in PropSys.log for the checks at the end.
            Global.Logging = logging;
            // The shortcut is only a text file with a .lnk name. The result is read from the
            // sibling file shortcut.properties, in which the test expects the line Name={GUID},
            // with the GUID in upper case and braces.
            string shortcut = NewFile(NewFolder(), "DSA.lnk");
            var activator = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

            Assert.True(PropSysController.GetInstance().SetFilePropertyValue(shortcut, "System.AppUserModel.ToastActivatorCLSID", activator));
            Assert.Contains("System.AppUserModel.ToastActivatorCLSID={0F8FAD5B-D9CB-469F-A165-70867728950E}", File.ReadAllLines(shortcut + ".properties"));

            // An unknown property name and a missing file both give false, and each logs which
            // shell call failed, with the name or path it was given.
            Assert.False(PropSysController.GetInstance().SetFilePropertyValue(shortcut, "System.NoSuchProperty", activator));
            Assert.False(PropSysController.GetInstance().SetFilePropertyValue(shortcut + ".missing", "System.AppUserModel.ToastActivatorCLSID", activator));
            // The logger is disposed first, so the log is read only after logging has ended.
            logging.Dispose();
            string log = File.ReadAllText(Path.Combine(folder, "PropSys.log"));
            Assert.Contains("PSGetPropertyKeyFromName(System.NoSuchProperty) failed", log);
            Assert.Contains("SHGetPropertyStoreFromParsingName(" + shortcut + ".missing) failed", log);
        }
    }
}
