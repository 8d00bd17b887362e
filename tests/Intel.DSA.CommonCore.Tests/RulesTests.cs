/*
 * Tests the rule helpers that judge drivers and software packages. They decide which INF files
 * mark a driver as OEM-customized, which installed driver counts as the most recent, which
 * packages are kept and how they are sorted by kind, which file a package gets, and how
 * hardware-ID patterns match. The factories Package and PackageFile build the inputs, naming each
 * object after its arguments so that objects built from different arguments differ. Most checks
 * use Assert.Same, which proves a helper returns the very object it was given and not a copy.
 */
using Intel.DSA.CommonCore;
using DSAClientCore.Models;
using Intel.DSA.Common.Enums;
using Intel.DSA.Common.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Rules.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Controllers.Configuration;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CommonCoreTests
{
    public class RulesTests : TestEnvironment
    {
        /// <summary>
        /// Passed to the calls whose log output the tests do not read.
        /// </summary>
        private readonly NoLogging _logging = new NoLogging();

        [Fact]
        public void Driver_OemCustomizedInfIsDetectedAndSaved()
        {
            // The fallback DSA directory is used, and its Logs\Local folder is created first,
            // because a detected INF is expected to be copied there.
            string localLogs = Path.Combine(UseFallbackDsaDirectory(), "Logs", "Local");
            Directory.CreateDirectory(localLogs);
            string folder = NewFolder();
            string oemInf = Path.Combine(folder, "oem12.inf");
            // The two INF files differ only in the SUBSYS_ part of the hardware ID. oem12, which
            // has that part, is expected to count as customized; oem13, with only the vendor and
            // device, is not.
            File.WriteAllText(oemInf, "[Models]\n%Dev% = Install, PCI\\VEN_8086&DEV_9A49&SUBSYS_0A3C1028\n");
            string plainInf = Path.Combine(folder, "oem13.inf");
            File.WriteAllText(plainInf, "[Models]\n%Dev% = Install, PCI\\VEN_8086&DEV_9A49\n");
            var controller = new DriverController();

            var oemDriver = new Driver { Description = "Graphics", InfFile = oemInf };
            controller.SetDriverOemCustomized(oemDriver, new LoggingController(false));
            var plainDriver = new Driver { Description = "Graphics", InfFile = plainInf };
            controller.SetDriverOemCustomized(plainDriver, _logging);
            // A driver whose flag is already false keeps it even with the customized INF, so a
            // value already set is not overwritten. A missing INF leaves the flag null.
            var checkedDriver = new Driver { InfFile = oemInf, IsOemCustomizedNoDetect = false };
            controller.SetDriverOemCustomized(checkedDriver, _logging);
            var missingDriver = new Driver { InfFile = Path.Combine(folder, "missing.inf") };
            controller.SetDriverOemCustomized(missingDriver, _logging);

            Assert.True(oemDriver.IsOemCustomizedNoDetect);
            // A detected INF is copied under the same name and with the same content into the
            // local logs folder.
            Assert.Equal(File.ReadAllText(oemInf), File.ReadAllText(Path.Combine(localLogs, "oem12.inf")));
            Assert.False(plainDriver.IsOemCustomizedNoDetect);
            Assert.False(checkedDriver.IsOemCustomizedNoDetect);
            Assert.Null(missingDriver.IsOemCustomizedNoDetect);
        }

        [Fact]
        public void Driver_MostRecentNonMicrosoftInstalledDriver()
        {
            var telemetry = new TelemetryController(new DcaTelemetry(), "1.0.0.0");
            var noVersion = new Driver { Description = "No version", Manufacturer = "Intel", IsInstalled = true, ReleaseDate = new DateTime(2020, 2, 1) };
            var older = new Driver { Description = "Older", Manufacturer = "Intel", Version = new Version(1, 0), IsInstalled = true };
            var newer = new Driver { Description = "Newer", Manufacturer = "Intel", Version = new Version(2, 0), IsInstalled = true };
            // The list mixes drivers that must be passed over: one not installed that has the
            // highest version (9.0), and the Inbox one at 8.0 whose manufacturer is Microsoft.
            // Among the rest, Newer at 2.0 wins over 1.0 and 0.5. The versionless driver is
            // skipped.
            var device = new Device
            {
                Drivers = new List<Driver>
                {
                    new Driver { Description = "Not installed", Manufacturer = "Intel", Version = new Version(9, 0), IsInstalled = false },
                    new Driver { Description = "Inbox", Manufacturer = "Microsoft", Version = new Version(8, 0), IsInstalled = true },
                    noVersion,
                    older,
                    newer,
                    new Driver { Description = "Oldest", Manufacturer = "Intel", Version = new Version(0, 5), IsInstalled = true },
                },
            };

            Assert.Same(newer, new DriverController().GetMostRecentNonMicrosoftDriver(device, _logging, telemetry));
            // With only the versionless driver and Older, Older is chosen, so a missing version
            // skips that driver rather than ending the search.
            Assert.Same(older, new DriverController().GetMostRecentNonMicrosoftDriver(new Device { Drivers = new List<Driver> { noVersion, older } }, _logging, telemetry));
            // Take(2) leaves only the not-installed driver and the Inbox one. Nothing qualifies,
            // so the result is null.
            Assert.Null(new DriverController().GetMostRecentNonMicrosoftDriver(new Device { Drivers = device.Drivers.Take(2).ToList() }, _logging, telemetry));
            // Meeting the versionless driver writes an event-log entry. The entry names
            // GetMostRecentDriverNullVersionException and shows the description followed by the
            // manufacturer and release date in parentheses.
            Assert.Contains(EventLogEntries(), e => e.Message.Contains("GetMostRecentDriverNullVersionException") && e.Message.Contains("No version (Intel, 02/01/2020)"));
            // DriverUniqueId joins Description, Manufacturer, Version, ReleaseDate and IsInstalled
            // with no separator. For Newer that is its description, its manufacturer and 2.0, then
            // the release date's default text, then True.
            Assert.Equal("NewerIntel2.0" + newer.ReleaseDate + "True", DriverController.DriverUniqueId(newer));
        }

        /// <summary>
        /// Builds a package with a single component of the given category and detection type. The
        /// Id joins category, detection type and values, so Package(Bios, File, "BIOS") gets the Id
        /// pBiosFileBIOS. The package Version is 1.0, which GetVersion falls back to.
        /// </summary>
        private static SoftwareConfiguration Package(ComponentCategory category, DetectionType detectionType, params string[] detectionValues)
        {
            return new SoftwareConfiguration
            {
                Id = "p" + category + detectionType + string.Join("", detectionValues),
                Name = "Package",
                Version = "1.0",
                Components = new List<SoftwareConfigurationComponent>
                {
                    new SoftwareConfigurationComponent { Category = category, DetectionType = detectionType, DetectionValues = detectionValues.ToList() },
                },
            };
        }

        [Fact]
        public void Package_IncludeConfigurationRules()
        {
            var graphics = Package(ComponentCategory.Graphics, DetectionType.Driver);
            // A graphics driver package is kept when the second argument is false and dropped when
            // it is true.
            Assert.True(SoftwareConfigurationHelper.IncludeConfiguration(graphics, false, _logging));
            Assert.False(SoftwareConfigurationHelper.IncludeConfiguration(graphics, true, _logging));

            var boardOnly = Package(ComponentCategory.Bios, DetectionType.File);
            // With IntelSystemOnly set and a board list, the package is refused when the flag
            // argument is false, both with no board and with another board. It is kept when the
            // flag is true and the board number matches apart from case (k12345-1 against
            // K12345-1).
            boardOnly.IntelSystemOnly = true;
            boardOnly.BoardNumbers = new List<string> { "K12345-1" };
            Assert.False(SoftwareConfigurationHelper.IncludeConfiguration(boardOnly, false, _logging));
            Assert.False(SoftwareConfigurationHelper.IncludeConfiguration(boardOnly, false, _logging, "J99999-1"));
            Assert.True(SoftwareConfigurationHelper.IncludeConfiguration(boardOnly, true, _logging, "k12345-1"));

            var empty = Package(ComponentCategory.Bios, DetectionType.File);
            empty.Components.Clear();
            // A package with no components is never kept, whatever its category.
            Assert.False(SoftwareConfigurationHelper.IncludeConfiguration(empty, false, _logging));
        }

        [Fact]
        public void Package_SelectionsVersionsAndOperatingSystemOverrides()
        {
            var driver = Package(ComponentCategory.Graphics, DetectionType.Driver);
            var program = Package(ComponentCategory.Graphics, DetectionType.Program);
            var bios = Package(ComponentCategory.Bios, DetectionType.File, "BIOS");
            var registry = Package(ComponentCategory.Graphics, DetectionType.File, "reg", "HKLM");
            var packages = new List<SoftwareConfiguration> { driver, program, bios, registry };

            // Each selector returns only its own kind. The file-detected Bios package with value
            // BIOS is both SelectBios's single result and SelectCustom's one entry. The file
            // package with the values reg and HKLM goes only to SelectRegistry.
            Assert.Equal(new[] { driver }, SoftwareConfigurationHelper.SelectDrivers(packages));
            Assert.Equal(new[] { program }, SoftwareConfigurationHelper.SelectPrograms(packages));
            Assert.Same(bios, SoftwareConfigurationHelper.SelectBios(packages));
            Assert.Equal(new[] { bios }, SoftwareConfigurationHelper.SelectCustom(packages));
            Assert.Equal(new[] { registry }, SoftwareConfigurationHelper.SelectRegistry(packages));

            var component = driver.Components[0];
            // Without a component version, GetVersion gives the package's 1.0. Once the component
            // has a version of its own, that one wins.
            Assert.Equal("1.0", SoftwareConfigurationHelper.GetVersion(driver, component));
            component.Version = "2.0";
            Assert.Equal("2.0", SoftwareConfigurationHelper.GetVersion(driver, component));

            // For an OS with DsaId W10, the filter drops the W11-only component. It keeps the one
            // that lists W10 and the first component, which has no overrides, in their original
            // order.
            var forOtherOs = new SoftwareConfigurationComponent { OperatingSystemOverrides = new List<string> { "W11" } };
            var forThisOs = new SoftwareConfigurationComponent { OperatingSystemOverrides = new List<string> { "W11", "W10" } };
            driver.Components.Add(forOtherOs);
            driver.Components.Add(forThisOs);
            Assert.Equal(new[] { component, forThisOs }, SoftwareConfigurationHelper.OperatingSystemOverridesFilter(driver, new OsDetails { DsaId = "W10" }));
        }

        /// <summary>
        /// Builds a file entry whose Name joins the extension and the URL. Its OperatingSystems
        /// list is empty unless some are given.
        /// </summary>
        private static SoftwareConfigurationFile PackageFile(FileExtensionType extension, string url = "https://downloads.example/f", params string[] operatingSystems)
        {
            return new SoftwareConfigurationFile { Name = extension + url, FileExtension = extension, Url = url, OperatingSystems = operatingSystems.ToList() };
        }

        [Fact]
        public void Package_PickFilePreferenceOrder()
        {
            var zip = PackageFile(FileExtensionType.ZIP);
            var exe = PackageFile(FileExtensionType.EXE);
            var msi = PackageFile(FileExtensionType.MSI);
            var cab = PackageFile(FileExtensionType.CAB);
            var msu = PackageFile(FileExtensionType.MSU);

            // PickFile prefers files by extension, whatever the input order: ZIP over EXE, CAB
            // over MSI and EXE, EXE over MSU, and MSU over MSI.
            Assert.Same(zip, SoftwareConfigurationHelper.PickFile(new[] { zip, exe }));
            Assert.Same(zip, SoftwareConfigurationHelper.PickFile(new[] { exe, zip }));
            Assert.Same(cab, SoftwareConfigurationHelper.PickFile(new[] { msi, exe, cab }));
            Assert.Same(exe, SoftwareConfigurationHelper.PickFile(new[] { exe, msu }));
            Assert.Same(msu, SoftwareConfigurationHelper.PickFile(new[] { msi, msu }));
            var laterCab = PackageFile(FileExtensionType.CAB, "https://downloads.example/later");
            // Between two CAB files, the later one in the list is chosen. An empty list gives
            // null.
            Assert.Same(laterCab, SoftwareConfigurationHelper.PickFile(new[] { cab, msi, laterCab }));
            Assert.Null(SoftwareConfigurationHelper.PickFile(new SoftwareConfigurationFile[0]));

            var package = Package(ComponentCategory.Graphics, DetectionType.Driver);
            package.Files = new List<SoftwareConfigurationFile> { msi, cab };
            // PickFiles stores each package's choice in PickedFile; msi and cab give cab, as
            // PickFile does.
            SoftwareConfigurationHelper.PickFiles(new List<SoftwareConfiguration> { package });
            Assert.Same(cab, package.PickedFile);
        }

        [Fact]
        public void Package_PickFilesByOsVerifiesTheUrl()
        {
            var secure = PackageFile(FileExtensionType.EXE, "https://downloads.example/driver.exe", "W10", "W11");
            var plain = PackageFile(FileExtensionType.EXE, "http://downloads.example/driver.exe", "W10");
            var relative = PackageFile(FileExtensionType.EXE, "/driver.exe", "W10");
            var otherOs = PackageFile(FileExtensionType.EXE, "https://downloads.example/other.exe", "W11");
            var package = Package(ComponentCategory.Graphics, DetectionType.Driver);
            package.Files = new List<SoftwareConfigurationFile> { secure, null, plain, relative, otherOs };
            var w10 = new OsDetails { DsaId = "W10" };

            // For W10 only the https file comes back. The null entry is skipped, and both the http
            // URL and the relative URL are refused, although they list W10.
            Assert.Equal(new[] { secure }, SoftwareConfigurationHelper.PickFilesByOs(package, w10, SourceEnvironment.PROD, _logging));
            // An OS that no file lists, or a null OS, gives null rather than an empty list.
            Assert.Null(SoftwareConfigurationHelper.PickFilesByOs(package, new OsDetails { DsaId = "W7" }, SourceEnvironment.PROD, _logging));
            Assert.Null(SoftwareConfigurationHelper.PickFilesByOs(package, null, SourceEnvironment.PROD, _logging));
        }

        [Fact]
        public void Package_HardwareIdWildcards()
        {
            var ids = new[] { "VEN_8086&DEV_9A49&SUBSYS_0A3C1028", "VEN_8086&DEV_9A49" };

            // A hardware ID with ? in it counts as a pattern; the plain ID does not.
            Assert.True(SoftwareConfigurationHelper.IsComponentHardwareIdRegex("VEN_8086&DEV_9A4?"));
            Assert.False(SoftwareConfigurationHelper.IsComponentHardwareIdRegex("VEN_8086&DEV_9A49"));
            // Matching ignores case (ven_ against VEN_), and ? stands for one character. DEV_46??
            // finds nothing because both IDs have DEV_9A49.
            Assert.True(SoftwareConfigurationHelper.IsHardwareIdRegexMatch(ids, "ven_8086&DEV_9A4?"));
            Assert.False(SoftwareConfigurationHelper.IsHardwareIdRegexMatch(ids, "VEN_8086&DEV_46??"));
            // * spans any run of characters. The helper returns the matching ID itself, here the
            // first one, since only it has SUBSYS_. A pattern that matches nothing gives null.
            Assert.Equal(ids[0], SoftwareConfigurationHelper.GetHardwareIdRegexMatch(ids, "VEN_8086&DEV_*&SUBSYS_*"));
            Assert.Null(SoftwareConfigurationHelper.GetHardwareIdRegexMatch(ids, "VEN_10DE*"));
            // A pattern is not searched for inside an ID: DEV_9A4? fails although both IDs contain
            // DEV_9A49.
            Assert.False(SoftwareConfigurationHelper.IsHardwareIdRegexMatch(ids, "DEV_9A4?"));
            // A backslash in the pattern matches the same backslash in the ID.
            Assert.True(SoftwareConfigurationHelper.IsHardwareIdRegexMatch(new[] { @"PCI\VEN_8086&DEV_9A49" }, @"PCI\VEN_8086&DEV_9A4?"));

            // A null pattern or a null ID list throws ArgumentNullException in each of these
            // helpers.
            Assert.Throws<ArgumentNullException>(() => SoftwareConfigurationHelper.IsComponentHardwareIdRegex(null));
            Assert.Throws<ArgumentNullException>(() => SoftwareConfigurationHelper.IsHardwareIdRegexMatch(null, "*"));
            Assert.Throws<ArgumentNullException>(() => SoftwareConfigurationHelper.IsHardwareIdRegexMatch(ids, null));
            Assert.Throws<ArgumentNullException>(() => SoftwareConfigurationHelper.GetHardwareIdRegexMatch(null, "*"));
            Assert.Throws<ArgumentNullException>(() => SoftwareConfigurationHelper.CreateRegexFromComponentHardwareId(null));
        }
    }
}
