using DSAClientCore.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Text.RegularExpressions;
using DSAClientCore.Models;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Intel.DSA.CommonCore.Rules.Controllers.Computer
{
    public class DriverController
    {
        /// <summary>
        /// Matches whole lines that contain VEN_ and DEV_ with alphanumeric values. Multiline makes
        /// ^ and $ apply per line. Because $ matches before \n, a line ending in \r keeps the \r in
        /// the match, which is why the log line trims it.
        /// </summary>
        private static readonly Regex _infHardwareIdPattern = new Regex(@"^.*VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+.*$", RegexOptions.Multiline);

        /// <summary>
        /// This runs at most once per driver: a flag that is already set returns at once. A driver
        /// counts as OEM customized when any hardware-id line of its INF file contains
        /// "&amp;SUBSYS", ignoring case.
        /// </summary>
        public void SetDriverOemCustomized(Driver driver, ILogging logging)
        {
            if (driver.IsOemCustomizedNoDetect != null)
                return;

            logging.TraceInformation($"driver: {driver.Description} ({driver.InfFile})", GetType());

            var isOemCustomized = false;
            try
            {
                // Read the text file
                using (StreamReader sr = new StreamReader(driver.InfFile))
                {
                    // Read the entire file into a string
                    string fileContents = sr.ReadToEnd();

                    // The full INF text is saved to the log folder under its file name before it
                    // is scanned.
                    logging.SaveLogFileNoBackup(fileContents, Path.GetFileName(driver.InfFile));



                    // Find all matches in the file contents
                    MatchCollection matches = _infHardwareIdPattern.Matches(fileContents);
                    logging.TraceInformation($"Found {matches.Count} lines with hardware ids in {driver.InfFile} for {driver.Description}", GetType());

                    // Loop through the matches and see if our SUBSYS value exists
                    if (matches.Count > 0)
                    {
                        for (int i = 0; i < matches.Count; i++)
                        {
                            logging.TraceInformation($"Device ID match: {matches[i].Value.TrimEnd()}", GetType());
                            // For example, "VEN_ABCD&DEV_1234&subsys_5678" counts, because the
                            // search ignores case.
                            var subsysIndex = matches[i].Value.IndexOf("&SUBSYS", StringComparison.OrdinalIgnoreCase);
                            if (subsysIndex > -1)
                            {
                                logging.TraceInformation($"Found a '&SUBSYS'. Driver {driver.Description} is OEM customized", GetType());
                                isOemCustomized = true;
                                break;
                            }
                        }
                    }

                    // This is set only after the file was read and scanned. If opening, reading or
                    // saving throws, the flag stays null, so a later call tries again.
                    driver.IsOemCustomizedNoDetect = isOemCustomized;
                }
            }
            catch (Exception ex)
            {
                logging.TraceError(ex, GetType());
            }

            // This also logs False when the file could not be read, although the flag was then not
            // set.
            logging.TraceInformation($"{isOemCustomized}", GetType());
        }

        /// <summary>
        /// Gets the most recent non Microsoft Driver installed
        /// </summary>
        /// <param name="device"></param>
        /// <param name="logging"></param>
        /// <param name="telemetry"></param>
        /// <returns></returns>
        public Driver GetMostRecentNonMicrosoftDriver(Device device, ILogging logging, ITelemetry telemetry)
        {
            Driver returnValue = null;
            // Loop through the drivers
            foreach (var driver in device.Drivers)
            {
                // if driver is not installed ignore it
                // This seems to happen in cases where drivers are installed via Setup.exe instead of PnPUtil for example
                if (driver.IsInstalled != true)
                {
                    logging.TraceInformation($"Skipping not-installed driver for comparison: {driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate:d}, {driver.Version}, {driver.InfFile})", GetType());
                    continue;
                }

                // if driver is a from Microsoft ignore it
                if (driver.Manufacturer == "Microsoft")
                {
                    // Only an exact, case-sensitive "Microsoft" manufacturer is skipped.
                    logging.TraceInformation($"Skipping Microsoft driver for comparison: {driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate:d}, {driver.Version}, {driver.InfFile})", GetType());
                    continue;
                }

                // if driver version is null
                if (driver.Version == null)
                {
                    logging.TraceInformation($"Null driver version while picking driver for comparison: {driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate:d}, {driver.Version}, {driver.InfFile})", GetType());
                    // The date is formatted with the invariant culture, so the recorded text does
                    // not vary by locale. This is recorded for every null-version candidate seen.
                    telemetry.RecordException(new GetMostRecentDriverNullVersionException($"{driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)})"), GetType());
                    // a null driver version is not a reason to skip the driver,
                    // we want to use it in an attempt to retrieve a newer driver
                }

                // if we don't have one, yet
                if (returnValue == null)
                {
                    logging.TraceInformation($"Picked driver for comparison: {driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate:d}, {driver.Version}, {driver.InfFile})", GetType());
                    returnValue = driver;
                    continue;
                }

                // if this driver is newer than the current one and is not null
                if (driver.Version != null && returnValue.Version != null && driver.Version > returnValue.Version)
                {
                    logging.TraceInformation($"Newer driver picked for comparison: {driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate:d}, {driver.Version}, {driver.InfFile})", GetType());
                    returnValue = driver;
                    continue;
                }

                // if the current driver is null, and this one is not
                // null version driver for a supported device that we want to update to
                if (returnValue.Version == null && driver.Version != null)
                {
                    // A null-version pick gives way to the first later driver with a version. Once
                    // a version is held, a null-version driver never replaces it.
                    returnValue = driver;
                    logging.TraceInformation($"Driver picked for comparison because current matched driver version is null and this driver version is not: {driver.Description} ({driver.Manufacturer}, {driver.ReleaseDate:d}, {driver.Version}, {driver.InfFile})", GetType());
                }
            }

            if (returnValue == null)
            {
                logging.TraceInformation($"No non-Microsoft driver available", GetType());
            }
            return returnValue;
        }

        /// <summary>
        /// Creates a unique identifier for driver
        /// </summary>
        /// <param name="driver">driver to be uniquely identified </param>
        /// <returns></returns>
        public static string DriverUniqueId(Driver driver)
        {

            // The six fields are concatenated in this order. Null fields format as empty text, and
            // ReleaseDate and IsInstalled use the current culture's formatting.
            return string.Format("{0}{1}{2}{3}{4}{5}", driver.Description, driver.Manufacturer, driver.Version, driver.ReleaseDate, driver.InfFile, driver.IsInstalled);
        }
    }
}
