using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonCoreTests
{
    /// <summary>
    /// Points the registry, the event log, the local application data, %SystemRoot% and the WMI and
    /// service stand-ins at folders of this test run, then sets Global up the way the product does, over an emptied registry.
    /// Every test class derives from it.
    /// </summary>
    public abstract class TestEnvironment
    {
        /// <summary>
        /// One root serves the whole process, so registry and event log contents build up across
        /// tests.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dsa-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string WmiRepository = Path.Combine(Root, "wmi.xml");
        public static readonly string ServicesDirectory = Path.Combine(Root, "services");
        public static readonly string EventLogDirectory = Path.Combine(Root, "eventlog");

        static TestEnvironment()
        {
            // Creating the services folder also creates Root, which later steps rely on.
            Directory.CreateDirectory(ServicesDirectory);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
            Directory.CreateDirectory(Path.Combine(Root, "local"));
            // These variables must be set before the first registry, event log or WMI access in
            // the process, hence the static constructor.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDirectory);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("SystemRoot", Path.Combine(Root, "windows"));
            Environment.SetEnvironmentVariable("DSA_WMI_REPOSITORY", WmiRepository);
            Environment.SetEnvironmentVariable("DSA_SERVICES_DIR", ServicesDirectory);
        }

        /// <summary>
        /// xUnit runs this for every test. Resetting Global and the keys keeps values from earlier
        /// tests from leaking in.
        /// </summary>
        protected TestEnvironment()
        {
            Global.Logging = new NoLogging();
            Global.Registry = new RegistryController();
            Global.Telemetry = new TelemetryController();
            Global.EventLogSource = null;
            // Only these keys are cleared. Anything written elsewhere persists for the rest of the
            // run.
            foreach (string key in new[] { "SOFTWARE\\Intel", "SOFTWARE\\Microsoft", "SOFTWARE\\Classes" })
            {
                Global.Registry.DeleteKey(RegistryHive.LocalMachine, key);
            }
            Global.Registry.DeleteKey(RegistryHive.ClassesRoot, "CLSID");
        }

        /// <summary>
        /// Has the product use its fallback DSA folder, under %SystemRoot%\Temp of this test run, and returns it.
        /// </summary>
        protected static string UseFallbackDsaDirectory()
        {
            new SettingsSourceController().SaveFlagSetting(SettingsReadController.DSA_DIRECTORY_FALLBACK_SETTING_NAME, true);
            return new SettingsReadController().GetDsaDirectory();
        }

        /// <summary>
        /// A new empty folder of this test run.
        /// </summary>
        protected static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// The entries of the local event log written by a source, oldest first.
        /// </summary>
        protected static List<EventLogEntry> EventLogEntries(string source = "DSAService")
        {
            // No event has been written yet for this source, so an empty list is returned instead
            // of querying a missing log.
            if (!EventLog.SourceExists(source))
            {
                return new List<EventLogEntry>();
            }

            using (var log = new EventLog(EventLog.LogNameFromSourceName(source, ".")))
            {
                // The log may hold entries from other sources, so they are filtered out.
                return log.Entries.Cast<EventLogEntry>().Where(e => e.Source == source).ToList();
            }
        }
    }
}
