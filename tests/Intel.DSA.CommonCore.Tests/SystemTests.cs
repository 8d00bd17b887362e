/*
 * Checks three system-facing helpers against the emptied registry and temporary folders that
 * TestEnvironment prepares. The helpers copy and redact installer logs into the DSA Installs
 * folder, read prerequisite values under LocalMachine, and locate the DCA executable and its
 * consent flag. Each test first asserts the result with nothing written, then writes registry
 * values or files one at a time and asserts how the result changes, so the order of steps inside a
 * test matters.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace CommonCoreTests
{
    public class SystemTests : TestEnvironment
    {
        [Fact]
        public void InstallerLogs_AreCopiedRedactedAndKept()
        {
            // The fallback setting is saved first so the copy is expected in the folder this
            // returns. Installs is created so Directory.GetFiles below has a folder to list.
            string installs = Path.Combine(UseFallbackDsaDirectory(), "Logs", "Local", "Installs");
            Directory.CreateDirectory(installs);
            // A fresh id in every file name keeps these logs apart from other files in the shared
            // temp folder, and lets the assertions match only this test's files.
            string id = Guid.NewGuid().ToString("N");
            string installerLog = Path.Combine(Path.GetTempPath(), "Intel®_Driver_&_Support_Assistant_" + id + ".log");
            string otherLog = Path.Combine(Path.GetTempPath(), "Other_Installer_" + id + ".log");
            // In the expected copy name the ® and & characters each become an underscore, so ®_
            // turns into __ and _&_ into ___.
            string copy = Path.Combine(installs, "Intel__Driver___Support_Assistant_" + id + ".log");
            try
            {
                // The user name after C:\Users\ is expected to be replaced with XXXX, with the
                // rest of the path left intact.
                File.WriteAllText(installerLog, @"Log at C:\Users\alice\AppData\Local\Temp\setup.log");
                // A log with an unrelated prefix. The Assert.Single below shows that only the log
                // with the installer prefix is copied.
                File.WriteAllText(otherLog, "other");

                Common.CopyInstallerLogs();
                Assert.Equal(@"Log at C:\Users\XXXX\AppData\Local\Temp\setup.log", File.ReadAllText(copy));
                Assert.Single(Directory.GetFiles(installs, "*" + id + "*"));

                // The source is changed and the system variant is called, yet the copy still holds
                // the first, redacted text, so this call leaves an existing copy as it was.
                File.WriteAllText(installerLog, "changed");
                Common.CopySystemInstallerLogs();
                Assert.Equal(@"Log at C:\Users\XXXX\AppData\Local\Temp\setup.log", File.ReadAllText(copy));
            }
            finally
            {
                // Only the source logs are removed here. The copy lies under Root, which
                // TestEnvironment deletes at process exit.
                File.Delete(installerLog);
                File.Delete(otherLog);
            }
        }

        [Fact]
        public void Prerequisites_DotNetReleaseAndMsvcVersionFromTheRegistry()
        {
            const string NDP = @"SOFTWARE\Microsoft\Net Framework Setup\NDP\v4\Client";
            const string MSVC = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\debug\X64";
            // The constructor deleted SOFTWARE\Microsoft, so both keys start out missing: a
            // missing Release reads as false and a missing Version as null.
            Assert.False(Common.IsRequiredDotNetVersionInstalled());
            Assert.Null(Common.GetMscvVersion());

            // A Release value is present but the check still reports false; only 528040 turns it
            // true, so the mere presence of the value is not enough.
            Global.Registry.SetIntvalue(RegistryHive.LocalMachine, NDP, "Release", 394801);
            Assert.False(Common.IsRequiredDotNetVersionInstalled());
            Global.Registry.SetIntvalue(RegistryHive.LocalMachine, NDP, "Release", 528040);
            Assert.True(Common.IsRequiredDotNetVersionInstalled());

            // An empty Version string is treated like a missing one, while a non-empty string
            // comes back unchanged, leading v included.
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, MSVC, "Version", "");
            Assert.Null(Common.GetMscvVersion());
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, MSVC, "Version", "v14.38.33135.00");
            Assert.Equal("v14.38.33135.00", Common.GetMscvVersion());
        }

        [Fact]
        public void Dca_ExecutableAvailabilityAndOptInFromTheRegistry()
        {
            const string COMMAND = @"CLSID\{FF0BBA15-4D9C-4C29-BBD9-1B8F3C65B85E}\Shell\Open\Command";
            var registry = new RegistryController();
            Assert.Null(DcaHelper.DcaExecutablePath());
            Assert.False(DcaHelper.IsDcaAvailable());
            Assert.False(DcaHelper.DcaOptedIn());

            string executable = Path.Combine(NewFolder(), "dca.exe");
            // The path is stored as the key's default value, which is why the value name is null.
            registry.SetStringValue(RegistryHive.ClassesRoot, COMMAND, null, executable);
            Assert.Equal(executable, DcaHelper.DcaExecutablePath());
            // The path alone is returned by DcaExecutablePath, but IsDcaAvailable stays false
            // until a file exists at that path.
            Assert.False(DcaHelper.IsDcaAvailable());
            File.WriteAllText(executable, "");
            Assert.True(DcaHelper.IsDcaAvailable());

            // Consent 0 reads as not opted in and 1 as opted in.
            registry.SetIntvalue(RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent", 0);
            Assert.False(DcaHelper.DcaOptedIn());
            registry.SetIntvalue(RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent", 1);
            Assert.True(DcaHelper.DcaOptedIn());
        }
    }
}
