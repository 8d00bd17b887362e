/*
 * Creates the log folder named on the command line and sets up file logging, registry access and
 * telemetry in Global before any other step runs. It then prints the source environment,
 * notification frequency and DSA folder settings, and writes them to the log. Next it prints the
 * Manufacturer and Model of each computer-system instance from WMI, before and after
 * FixComputerSystemValue. Last, it records an app-install event and prints the newest DSAService
 * entry from the event log, then closes the log.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Sets Global up the way the product does and runs a few of the library's jobs.
    /// Usage: Example.exe LOG_FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Example.exe LOG_FOLDER");
                // Exit code 2 marks wrong usage; a full run returns 0.
                return 2;
            }

            // CreateDirectory returns the folder even when it already exists, so an existing
            // folder is reused; FullName makes the log path printed at the end absolute.
            string logFolder = Directory.CreateDirectory(args[0]).FullName;
            var logging = new LoggingController(false);
            logging.Initialize(logFolder, "Example.log", false, false);
            Global.Logging = logging;
            Global.Registry = new RegistryController();
            Global.Telemetry = new TelemetryController(new DcaTelemetry(), "1.0.0.0");

            // Settings, read and logged
            var settings = new SettingsReadController();
            Console.WriteLine("Source environment: " + settings.GetSourceEnvironment());
            Console.WriteLine("Notification frequency: " + settings.GetNotificationFrequency());
            Console.WriteLine("DSA folder: " + settings.GetDsaDirectory());
            settings.LogSettings(logging);

            // A computer-system value from WMI, normalised
            var wmi = new WmiSearchController(logging);
            // Each instance prints two lines, one for Manufacturer and one for Model, each showing
            // the normalised WMI value and what FixComputerSystemValue turns it into.
            foreach (var instance in wmi.SearchClass("Win32_ComputerSystem").Instances.Values)
            {
                foreach (string property in new[] { "Manufacturer", "Model" })
                {
                    string value = wmi.NormalizeWmiPropertyValue(instance.Property(property));
                    Console.WriteLine($"{property}: {value} -> {wmi.FixComputerSystemValue(value)}");
                }
            }

            // An app-install telemetry event, read back from the event log
            Global.Telemetry.RecordAppInstall("Success", TelemetryInstallerType.Msi);
            // LogNameFromSourceName looks up the log that the DSAService source is registered
            // under on the local computer (".").
            using (var eventLog = new EventLog(EventLog.LogNameFromSourceName("DSAService", ".")))
            {
                // LastOrDefault picks the newest entry from that source; when there is none, entry
                // is null and the ?. operators print empty fields.
                var entry = eventLog.Entries.Cast<EventLogEntry>().LastOrDefault(e => e.Source == "DSAService");
                Console.WriteLine("Telemetry event " + entry?.InstanceId + ": " + entry?.Message);
            }

            logging.Dispose();
            Console.WriteLine("Log: " + Path.Combine(logFolder, "Example.log"));
            return 0;
        }
    }
}
