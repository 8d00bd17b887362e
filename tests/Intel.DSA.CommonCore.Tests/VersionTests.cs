using Intel.DSA.CommonCore;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace CommonCoreTests
{
    public class VersionTests : TestEnvironment
    {
        private const string UPGRADE_CODE = "{12345678-ABCD-EF01-2345-6789ABCDEF01}";
        private const string PRODUCT_CODE = "{0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0}";

        [Fact]
        public void VersionDetection_InstalledVersionByUpgradeCodeThenProductCode()
        {
            var registry = new RegistryController();
            var detection = new VersionDetectionController(new NoLogging(), registry);
            Assert.Null(detection.GetVersion(DetectionType.ProductUpgradeCode, UPGRADE_CODE));

            // Windows Installer keeps the codes packed: groups reversed, then the bytes' digits swapped
            registry.SetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\Installer\UpgradeCodes\87654321DCBA10FE32547698BADCFE10", "C3D2E1F0A5B4879678695A4B3C2D1E0F", "");
            registry.SetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + PRODUCT_CODE, "DisplayVersion", "5.4.3.2");

            Assert.Equal("5.4.3.2", detection.GetVersion(DetectionType.ProductUpgradeCode, UPGRADE_CODE));
            Assert.Equal("5.4.3.2", detection.GetVersion(DetectionType.ProductUpgradeCode, PRODUCT_CODE));
            Assert.Null(detection.GetVersion(DetectionType.ProductUpgradeCode, "not a guid"));
            Assert.Null(detection.GetVersion(DetectionType.Program, PRODUCT_CODE));

            detection.SetGetVersion((type, query) => type + ":" + query);
            Assert.Equal("File:x", detection.GetVersion(DetectionType.File, "x"));
        }

        [Fact]
        public void CompareVersions_UnequalLengthsAndEmpties()
        {
            Assert.Equal(0, Common.CompareVersions(new[] { 1, 2 }, new[] { 1, 2, 0 }, null));
            Assert.Equal(1, Common.CompareVersions(new[] { 1, 3 }, new[] { 1, 2, 9 }, null));
            Assert.Equal(-1, Common.CompareVersions(new[] { 1, 2, 0, 1 }, new[] { 1, 2, 1 }, null));
            Assert.Equal(-1, Common.CompareVersions(new int[0], new[] { 1 }, null));
            Assert.Equal(1, Common.CompareVersions(new[] { 1 }, new int[0], null));
            Assert.Equal(-1, Common.CompareVersions(null, new[] { 1 }, null));
        }

        [Fact]
        public void CompareVersionStrings_FallsBackToTheMask()
        {
            Assert.Equal(-1, Common.CompareVersionStrings("1.2.3", "1.10", null));
            Assert.Equal(0, Common.CompareVersionStrings("2.0", "2.0", null));
            Assert.Equal(1, Common.CompareVersionStrings("31.0.101.4091 (DCH)", "31.0.101.4090", null));
            Assert.Equal(-1, Common.CompareVersionStrings("1.2a", "1.3", null));
            Assert.Equal(new[] { 1, 4 }, MaskController.ApplyComparisonMask("1.2b.3.4", "x.0.0.x", null));
            Assert.Empty(MaskController.ApplyComparisonMask("beta", null, null));
        }

        [Fact]
        public void Helpers_DatesRevisionsPathsAndSymbols()
        {
            Assert.Equal("1/5/2026", Common.GetInvariantDateString(new DateTime(2026, 1, 5, 13, 0, 0)));
            Assert.Equal(new DateTime(2026, 1, 5), Common.GetInvariantDate("1/5/2026"));
            Assert.Equal("3B (REV C)", Common.TranslateDualBandRevision("3B"));
            Assert.Equal("10 (REV D)", Common.TranslateDualBandRevision("10"));

            Assert.Equal(Path.Combine(@"D:\Apps", "DSA"), Common.AddDsaToPathIfNeeded(@"D:\Apps"));
            Assert.Equal(@"D:\Apps\dsa", Common.AddDsaToPathIfNeeded(@"D:\Apps\dsa"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Common.AddDsaToPathIfNeeded(@"D:\" + new string('a', 254)));

            Assert.Equal("Intel® Graphics™ Command Center™", CrossSolutionCommon.FixSymbols("Intel(R) Graphics(TM) Command Center(tm)"));
            Assert.Equal("cba", CrossSolutionCommon.Reverse("abc"));
            Assert.Equal("badc", CrossSolutionCommon.PairwiseReverse("abcd"));
            Assert.Throws<Exception>(() => CrossSolutionCommon.PairwiseReverse("abc"));

            string id = @"PCI\VEN_8086&DEV_9A49&SUBSYS_0A3C1028&REV_01";
            Assert.Equal("VEN_8086&DEV_9A49&SUBSYS_0A3C1028&REV_01", CrossSolutionCommon.IncludedHardwareIdPatterns.Find(p => p.IsMatch(id)).Match(id).Value);
            Assert.Equal("VID_8087&PID_0026", CrossSolutionCommon.IncludedHardwareIdPatterns.Find(p => p.IsMatch(@"USB\VID_8087&PID_0026")).Match(@"USB\VID_8087&PID_0026").Value);

#if DEBUG
            Assert.True(Common.IsDevBuild());
            Assert.False(Common.IsProdBuild());
#else
            Assert.True(Common.IsProdBuild());
#endif
        }
    }
}
