/*
 * Exercises the telemetry layer end to end. This covers the event-log records TelemetryController
 * writes and its opt-in, OS id and exception-location helpers. It also covers the snapshot file
 * and InstallationTelemetryController's argument parsing, installation id, user agent, request
 * URLs and network sends. Event-log checks filter by event id and by a GUID token placed in each
 * message, because the local event log under Root is shared by every test in the process. The
 * registry starts empty in each test because the TestEnvironment constructor deletes the keys
 * first.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using TelemetryServerStub;
using Xunit;

namespace CommonCoreTests
{
    public class TelemetryTests : TestEnvironment
    {
        /// <summary>
        /// xUnit builds a new test-class instance for every test, so each test gets its own
        /// controller. The version given here is what records and the snapshot are expected to
        /// carry as DSAVersion.
        /// </summary>
        private readonly TelemetryController _telemetry = new TelemetryController(new DcaTelemetry(), "1.2.3.4");

        private static string[] Events(TelemetryEventIds id, string token)
        {
            // InstanceId is a long, hence the cast. The token filter drops entries left by other
            // tests that wrote the same event id.
            return EventLogEntries().Where(e => e.InstanceId == (long)id && e.Message.Contains(token)).Select(e => e.Message).ToArray();
        }

        private static TelemetryDeviceDetails Device(string name, int properties = 0)
        {
            var device = new TelemetryDeviceDetails { Name = name, Manufacturer = "Intel" };
            // Each property value is 255 characters, so a device with 70 properties carries 70 ×
            // 255 = 17,850 characters of values, and two such devices carry 35,700.
            device.Properties.AddRange(Enumerable.Range(0, properties).Select(i => new TelemetryProperty("Property" + i, new string('v', 255))));
            return device;
        }

        [Fact]
        public void Telemetry_EachRecordWritesItsEventToTheEventLog()
        {
            string token = Guid.NewGuid().ToString("N");
            // The assertion below expects %1 to appear in the log as $1.
            _telemetry.RecordAppInstall("Installed %1 " + token, TelemetryInstallerType.Msi);
            _telemetry.RecordAppUninstall("Removed " + token, TelemetryInstallerType.IntegrationBridge);
            _telemetry.RecordAppUpgrade("Upgraded " + token, "2.0.0.1", TelemetryInstallerType.Msi);
            var update = new TelemetryUpdateDetails { Id = token, Name = "Graphics driver", Version = "31.0", Result = "Success" };
            // With these two large devices, the download and install records are expected to write
            // one event per device. The update event itself leaves the device names out.
            update.Devices.Add(Device("Iris Xe " + token, 70));
            update.Devices.Add(Device("Arc A770 " + token, 70));
            _telemetry.RecordDownload(update);
            _telemetry.RecordInstall(update);
            // The exception is recorded without being thrown, so it has no stack trace. The entry
            // is still expected to name this class and this method, which is the caller fallback
            // GetExceptionLocation shows further down.
            _telemetry.RecordException(new InvalidOperationException("broken " + token), GetType());
            // The true argument appears as FromIntegrationBridge true in the info entry.
            _telemetry.RecordInfo(new Exception("note " + token), GetType(), true);

            Assert.Contains("Installed $1", Events(TelemetryEventIds.AppInstall, token).Single());
            Assert.Contains("<DSAVersion>1.2.3.4</DSAVersion>", Events(TelemetryEventIds.AppUninstall, token).Single());
            Assert.Contains("<PreviousVersion>2.0.0.1</PreviousVersion>", Events(TelemetryEventIds.AppUpgrade, token).Single());
            Assert.DoesNotContain("Iris Xe", Events(TelemetryEventIds.UpdateDownload, token).Single());
            Assert.Single(Events(TelemetryEventIds.UpdateDownloadDevice, "Iris Xe " + token));
            Assert.Single(Events(TelemetryEventIds.UpdateDownloadDevice, "Arc A770 " + token));
            Assert.Single(Events(TelemetryEventIds.UpdateInstall, token));
            // Both device names contain the token, so filtering by the token alone finds both
            // install device events.
            Assert.Equal(2, Events(TelemetryEventIds.UpdateInstallDevice, token).Length);
            string exception = Events(TelemetryEventIds.Exception, token).Single();
            Assert.Contains("System.InvalidOperationException", exception);
            Assert.Contains(typeof(TelemetryTests).FullName, exception);
            Assert.Contains(nameof(Telemetry_EachRecordWritesItsEventToTheEventLog), exception);
            Assert.Contains("<FromIntegrationBridge>true</FromIntegrationBridge>", Events(TelemetryEventIds.Info, token).Single());

            var bothDevices = new TelemetryEventUpdateDownload { Update = update };
            // Given the whole update with both devices' 35,700 characters of values, the
            // conversion returns null instead of XML.
            Assert.Null(TelemetryController.ConvertTelemetryObjectToEventSafeXml(bothDevices));
        }

        [Fact]
        public void Telemetry_BlankInputAndDroppedExceptionsRecordNothing()
        {
            // All entries from the source are counted, not filtered by token, so any write by the
            // calls below would change the count.
            int before = EventLogEntries().Count;
            // Whitespace-only or null text, a blank previous version and null update details each
            // make the record write nothing.
            _telemetry.RecordAppInstall(" ", TelemetryInstallerType.Msi);
            _telemetry.RecordAppUninstall(null, TelemetryInstallerType.Msi);
            _telemetry.RecordAppUpgrade("Upgraded", " ", TelemetryInstallerType.Msi);
            _telemetry.RecordDownload(null);
            _telemetry.RecordInstall(null);
            _telemetry.RecordException(null, GetType());
            // An IOException carrying either disk-full HResult is dropped, and so is an
            // OutOfMemoryException given to RecordInfo.
            _telemetry.RecordException(new IOException("disk full", TelemetryController.HR_ERROR_DISK_FULL), GetType());
            _telemetry.RecordException(new IOException("handle disk full", TelemetryController.HR_ERROR_HANDLE_DISK_FULL), GetType());
            _telemetry.RecordInfo(new OutOfMemoryException(), GetType());
            Assert.Equal(before, EventLogEntries().Count);

            // An IOException with its default HResult is written, so the drop depends on the
            // HResult, not on the exception type.
            _telemetry.RecordException(new IOException("access denied"), GetType());
            Assert.Equal(before + 1, EventLogEntries().Count);
        }

        [Fact]
        public void Telemetry_OptInOsIdAndExceptionLocation()
        {
            // Opt-in reads the same LocalMachine Consent value that DcaHelper.DcaOptedIn reads;
            // with the key deleted it is false.
            Assert.False(_telemetry.GetOptIn());
            Global.Registry.SetIntvalue(RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent", 1);
            Assert.True(_telemetry.GetOptIn());

            // The OS id is stored unchanged in the DSA settings key, under the name
            // Common.IDSA_OS_ID_REGISTRY_NAME.
            _telemetry.SetOsId("W11-23H2");
            Assert.Equal("W11-23H2", Global.Registry.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, Common.IDSA_OS_ID_REGISTRY_NAME));

            // The odd-length string makes PairwiseReverse throw, so the exception has a real stack
            // trace. Its location is the product frame inside PairwiseReverse, not the type passed
            // as the caller.
            Exception thrown = Record.Exception(() => CrossSolutionCommon.PairwiseReverse("odd"));
            _telemetry.GetExceptionLocation(thrown, GetType(), out string method, out Type type);
            Assert.Equal(nameof(CrossSolutionCommon.PairwiseReverse), method);
            Assert.Equal(typeof(CrossSolutionCommon), type);
            // A frame of a framework type such as System.Int32 is not accepted as a location.
            Assert.False(TelemetryController.GetDsaTypeAndMethodFromStackTrace("   at System.Int32.Parse(String s)", out _, out _));

            // A new FormatException has no stack trace, so the location falls back to the type
            // passed in and to the method that called.
            _telemetry.GetExceptionLocation(new FormatException(), GetType(), out method, out type);
            Assert.Equal(nameof(Telemetry_OptInOsIdAndExceptionLocation), method);
            Assert.Equal(GetType(), type);
        }

        [Fact]
        public void Snapshot_IsWrittenWithTheApplicationsAndDevices()
        {
            var snapshot = new TelemetrySnapshot();
            snapshot.Applications.Add(new TelemetryApplicationDetails { Description = "Graphics Command Center", Version = "1.100.5", InstallDate = "1/5/2026" });
            snapshot.Devices.Add(Device("Wi-Fi 6 AX201"));
            snapshot.Devices[0].AddHardwareId(@"PCI\VEN_8086&DEV_A0F0");

            _telemetry.RecordSnapshot(snapshot, false);

            // XDG_DATA_HOME points local application data at Root\local, which is why the snapshot
            // file is looked for there.
            XDocument written = XDocument.Load(Path.Combine(Root, "local", "Intel", "SUR", "IDSA", "dsa-snapshot.xml"));
            XNamespace ns = "https://www.intel.com";
            Assert.Equal("Graphics Command Center", written.Root.Element(ns + "Applications").Elements().Single().Element(ns + "Description").Value);
            Assert.Equal("1/5/2026", written.Descendants(ns + "InstallDate").Single().Value);
            Assert.Equal("Wi-Fi 6 AX201", written.Root.Element(ns + "Devices").Elements().Single().Element(ns + "Name").Value);
            Assert.Equal(@"PCI\VEN_8086&DEV_A0F0", written.Descendants(ns + "HardwareIds").Single().Value);
            // DSAVersion comes from the controller's constructor, and an OS element is written
            // although the test sets none.
            Assert.Equal("1.2.3.4", written.Root.Element(ns + "DSAVersion").Value);
            Assert.NotNull(written.Root.Element(ns + "OS"));
        }

        [Fact]
        public void InstallationTelemetry_DetailsFromInstallerArguments()
        {
            var controller = new InstallationTelemetryController(new NoLogging());

            // Names and values match regardless of case: SOURCEENVIRONMENT, sourceinstaller and
            // SourceInstallerAction are all read, and int, IntegrationBridge and autoupdate map to
            // their enum members. The /quiet switch, which has no equals sign, does not disturb
            // them.
            var details = controller.GetDetailsFromArgs(new[] { "/quiet", "SOURCEENVIRONMENT=int", "sourceinstaller=IntegrationBridge", "SourceInstallerAction=autoupdate" });
            Assert.Equal(SourceEnvironment.INT, details.SourceEnvironment);
            Assert.Equal(TelemetryInvokedProgramName.IntegrationBridge, details.InvokedProgramName);
            Assert.Equal(TelemetryRequestInitiator.AutoUpdate, details.RequestInitiator);

            // The same pairs are read from a single command-line string. The unknown installer
            // name nobody leaves InvokedProgramName null rather than failing, and the missing
            // action leaves RequestInitiator null.
            details = controller.GetDetailsFromCommandLine("/passive SourceEnvironment=cert1 SOURCEINSTALLER=nobody");
            Assert.Equal(SourceEnvironment.CERT1, details.SourceEnvironment);
            Assert.Null(details.InvokedProgramName);
            Assert.Null(details.RequestInitiator);
        }

        [Fact]
        public void InstallationTelemetry_InstallationIdInTheRegistry()
        {
            var controller = new InstallationTelemetryController(new NoLogging());
            // With the settings key emptied, GetInstallationId throws. GetOrGenerateInstallationId
            // creates a D-format GUID (hyphens, no braces), stores it and returns the same value
            // on later calls.
            Assert.ThrowsAny<Exception>(() => controller.GetInstallationId());

            string generated = controller.GetOrGenerateInstallationId();
            Assert.True(Guid.TryParseExact(generated, "D", out _));
            Assert.Equal(generated, controller.GetInstallationId());
            Assert.Equal(generated, controller.GetOrGenerateInstallationId());

            string chosen = Guid.NewGuid().ToString("D");
            // Only the D format is accepted. A non-GUID and a braced B-format GUID are both
            // refused and leave the stored id alone.
            Assert.True(controller.SetInstallationId(chosen));
            Assert.Equal(chosen, controller.GetInstallationId());
            Assert.False(controller.SetInstallationId("not-a-guid"));
            Assert.False(controller.SetInstallationId(Guid.NewGuid().ToString("B")));
            Assert.Equal(chosen, controller.GetInstallationId());

            // A braced value written straight to the registry makes GetInstallationId throw, and
            // GetOrGenerateInstallationId replaces it with a new id instead of reusing the braced
            // one.
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, "InstallationId", "{" + chosen + "}");
            Assert.ThrowsAny<Exception>(() => controller.GetInstallationId());
            Assert.NotEqual(chosen, controller.GetOrGenerateInstallationId());

            Global.Registry.DeleteValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, "InstallationId");
            Assert.True(controller.SetInstallationId(chosen));
            Assert.Equal(chosen, controller.GetInstallationId());
        }

        [Fact]
        public async Task InstallationTelemetry_UserAgentRequestsAndTheServer()
        {
            string folder = NewFolder();
            var logging = new LoggingController(false);
            logging.Initialize(folder, "Installer.log", false, false);
            var controller = new InstallationTelemetryController(logging);
            string id = controller.GetOrGenerateInstallationId();
            // The user agent is program/version, then a list in parentheses separated by "; ": the
            // id, the invoked program and the initiator written in lower case, and the last
            // version argument.
            var userAgent = InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DsaInstaller, "24.1.13.10", id, TelemetryInvokedProgramName.Msi, TelemetryRequestInitiator.User, "23.4.39.9");
            Assert.Equal($"DSAInstaller/24.1.13.10 ({id}; msi; user; 23.4.39.9)", userAgent.ToString());

            Assert.True(controller.SetUserAgent(userAgent));
            // Only the first user agent is kept: a second SetUserAgent returns false and
            // GetUserAgent returns the same instance. The network controller created below sends
            // this same value, so it is shared beyond this controller.
            Assert.False(controller.SetUserAgent(InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DsaTray, "1.0", id)));
            Assert.Same(userAgent, controller.GetUserAgent());

            // Each environment selects a host: INT preprod, DEV dev, CERT1 qa, and null the host
            // without a suffix. The path is v2/resource/action followed by whichever of version,
            // result and detail are given. A null version is skipped, so failure follows upgrade
            // directly, and a detail given without version and result is left out.
            Assert.Equal("https://telemetry-preprod.example/v2/dsa/install/24.1.13.10/success/reboot", controller.GetRequest(TelemetryResource.Dsa, TelemetryAction.Install, SourceEnvironment.INT, "24.1.13.10", "success", "reboot").ToString());
            Assert.Equal("https://telemetry.example/v2/dsa/uninstall", controller.GetRequest(TelemetryResource.Dsa, TelemetryAction.Uninstall, null, resultDetail: "ignored").ToString());
            Assert.Equal("https://telemetry-dev.example/v2/dsa/upgrade/failure", controller.GetRequest(TelemetryResource.Dsa, TelemetryAction.Upgrade, SourceEnvironment.DEV, null, "failure").ToString());
            Assert.StartsWith("https://telemetry-qa.example/v2/", controller.GetRequest(TelemetryResource.Dsa, TelemetryAction.Install, SourceEnvironment.CERT1).ToString());

            using (var server = new TelemetryServer())
            {
                // The local server records each request's path and user agent and answers with its
                // StatusCode, so both the sent request and a failure can be checked.
                server.Start();
                var network = new TelemetryNetworkController(new NoLogging());
                Assert.True(await network.SendGetRequest(new Uri(server.BaseUri, "v2/dsa/install/24.1.13.10/success")));
                Assert.Equal("/v2/dsa/install/24.1.13.10/success", server.Requests.Single().Path);
                Assert.Equal(userAgent.ToString(), server.Requests.Single().UserAgent);

                server.StatusCode = 500;
                // A 500 answer makes SendGetRequest return false instead of throwing.
                Assert.False(await network.SendGetRequest(new Uri(server.BaseUri, "v2/dsa/install")));
            }

            // With the server gone, RecordEvent to the PROD host does not throw; it writes "Failed
            // to record event" to the installer log. The log is read only after logging.Dispose.
            await controller.RecordEvent(TelemetryResource.Dsa, TelemetryAction.Install, SourceEnvironment.PROD);
            logging.Dispose();
            Assert.Contains("Failed to record event", File.ReadAllText(Path.Combine(folder, "Installer.log")));
        }
    }
}
