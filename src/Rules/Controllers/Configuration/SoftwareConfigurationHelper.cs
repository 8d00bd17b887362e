/*
 * Filters and selects software configurations for the local system. IncludeConfiguration decides
 * whether a configuration applies at all, using board number, component presence and LTSC state.
 * OperatingSystemOverridesFilter narrows a configuration's components to the detected OS. The
 * Select methods split a list by detection type or category. PickFilesByOs and PickFile then
 * narrow the files to install, first by OS tag and download URL check, then by extension
 * preference. The remaining methods turn component hardware ids containing * or ? into anchored,
 * case-insensitive regexes and match them against a device's hardware ids.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.Linq;
using DSAClientCore.Models;
using Intel.DSA.Common.Enums;
using Intel.DSA.Common.Models;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Enums;
using Serilog;
using Serilog.Events;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Intel.DSA.CommonCore.Rules.Controllers.Configuration
{
    public class SoftwareConfigurationHelper
    {
        /// <summary>
        /// Runs four checks in order and returns false at the first one that fails, logging the
        /// reason. The component checks must come before the graphics test, because that test reads
        /// the first component.
        /// </summary>
        public static bool IncludeConfiguration(SoftwareConfiguration configuration, bool isOsLtsc, ILogging logging, string boardNumber = null)
        {
            // If we have no board number and the configuration is intel system only...
            if (boardNumber == null && configuration.IntelSystemOnly)
            {
                logging.TraceInformation($"Skipped package {configuration.Id} ({configuration.Name}) because it is IntelSystemOnly", typeof(SoftwareConfigurationHelper));
                // Don't use it.
                return false;
            }

            // If we have a board number...
            if (boardNumber != null)
            {
                // And the configuration is only for other board numbers...
                if (configuration.BoardNumbers.All(bn => !bn.Equals(boardNumber, StringComparison.OrdinalIgnoreCase)))
                {
                    // All returns true for an empty BoardNumbers list, so a configuration with no
                    // board numbers is skipped whenever a board number is given; the comparison
                    // ignores case.
                    logging.TraceInformation($"Skipped package {configuration.Id} ({configuration.Name}) because it is does not have board number {boardNumber}", typeof(SoftwareConfigurationHelper));

                    // Don't use it.
                    return false;
                }
            }

            // If the configuration has no components..
            if (configuration.Components == null || configuration.Components.Count == 0)
            {
                logging.TraceInformation($"Skipped package {configuration.Id} ({configuration.Name}) because it does not have any components", typeof(SoftwareConfigurationHelper));

                // Don't use it.
                return false;
            }

            // If the package is graphics and the OS is not supported...
            if (configuration.Components.First().Category == 
		ComponentCategory.Graphics & isOsLtsc)
            {
                // First() cannot throw here, because the previous check already returned for null
                // or empty Components. Only the first component's category decides whether the
                // package counts as graphics.
                logging.TraceInformation($"Skipped package {configuration.Id} ({configuration.Name}) because graphics drivers are not supported on LTSC OSes", typeof(SoftwareConfigurationHelper));

                // Don't use it.
                return false;
            }

            // Otherwise, use it!
            return true;
        }

        /// <summary>
        /// Keeps a component when it lists no OS overrides, or when one of its overrides equals the
        /// detected OS DsaId. For example, components A with no overrides, B with overrides [5, 7]
        /// and C with [9], checked against DsaId 7, give [A, B]. Components and each
        /// OperatingSystemOverrides list are dereferenced without null checks.
        /// </summary>
        public static List<SoftwareConfigurationComponent> OperatingSystemOverridesFilter(SoftwareConfiguration softwareConfiguration, OsDetails detectedOperatingSystem)
        {
            var compatibleComponents = new List<SoftwareConfigurationComponent>();
            foreach (var component in softwareConfiguration.Components)
            {
                if (component.OperatingSystemOverrides.Count > 0)
                {
                    foreach (var overrideOsDsaId in component.OperatingSystemOverrides)
                    {
                        if (detectedOperatingSystem.DsaId == overrideOsDsaId)
                        {
                            compatibleComponents.Add(component);
                            // Stops after the first matching override, so a component that lists
                            // the same id twice is still added only once.
                            break;
                        }
                    }
                }
                else
                {
                    compatibleComponents.Add(component);
                }
            }

            return compatibleComponents;
        }

        /// <summary>
        /// Iterates through the configurations and sets the PickedFile
        /// </summary>
        /// <param name="softwareConfigurations"></param>
        public static void PickFiles(List<SoftwareConfiguration> softwareConfigurations)
        {
            // iterate through each software configuration
            foreach (var softwareConfiguration in softwareConfigurations)
            {
                // Pick the file to be applied from the files section
                softwareConfiguration.PickedFile = PickFile(softwareConfiguration.Files);
            }
        }

        public static List<SoftwareConfiguration> SelectDrivers(IList<SoftwareConfiguration> configurations)
        {
            // Any is used, so a configuration with mixed components can appear in both this list
            // and the SelectPrograms list.
            return configurations.Where(config => config.Components.Any(c => c.DetectionType == DetectionType.Driver)).ToList();
        }

        public static List<SoftwareConfiguration> SelectPrograms(IList<SoftwareConfiguration> configurations)
        {
            return configurations.Where(config => config.Components.Any(c => c.DetectionType == DetectionType.Program)).ToList();
        }

        public static SoftwareConfiguration SelectBios(IList<SoftwareConfiguration> configurations)
        {
            // Returns only the first configuration whose components are all BIOS, or null. A
            // configuration with no components also passes All.
            return configurations.FirstOrDefault(record => record.Components.All(c => c.Category == ComponentCategory.Bios));
        }

        public static List<SoftwareConfiguration> SelectCustom(IList<SoftwareConfiguration> configurations)
        {
            // Custom and registry selection differ only in whether the first detection value
            // equals "REG", ignoring case. An empty DetectionValues list yields null, so that
            // component counts as custom. A configuration with no components passes All in both
            // methods.
            return configurations.Where(config => config.Components.All(c => c.DetectionType == DetectionType.File && !"REG".Equals(c.DetectionValues.FirstOrDefault(), StringComparison.OrdinalIgnoreCase))).ToList();
        }

        public static List<SoftwareConfiguration> SelectRegistry(IList<SoftwareConfiguration> configurations)
        {
            return configurations.Where(config => config.Components.All(c => c.DetectionType == DetectionType.File && "REG".Equals(c.DetectionValues.FirstOrDefault(), StringComparison.OrdinalIgnoreCase))).ToList();
        }

        public static string GetVersion(SoftwareConfiguration configuration, SoftwareConfigurationComponent matchedComponent)
        {
            // A version set on the matched component takes priority over the configuration's
            // version.
            return matchedComponent.Version ?? configuration.Version;
        }

        /// <summary>
        /// Finds the correct file for the current os.
        /// </summary>
        /// <param name="softwareConfiguration"></param>
        /// <param name="sourceEnvironment"></param> 
        /// <param name="detectedOperatingSystem">Detected Operating System</param>
        public static List<SoftwareConfigurationFile> PickFilesByOs(SoftwareConfiguration softwareConfiguration, OsDetails detectedOperatingSystem, SourceEnvironment sourceEnvironment, ILogging logging)
        {
            if (detectedOperatingSystem == null || softwareConfiguration.Files == null)
            {
                // Null means that nothing could be picked, not an empty list.
                return null;
            }

            List<SoftwareConfigurationFile> files = new List<SoftwareConfigurationFile>();

            // Null entries in Files are skipped rather than dereferenced.
            foreach (var file in softwareConfiguration.Files.Where(fi => fi != null))
            {
                // A file with a null OperatingSystems list gives null from the null-conditional,
                // which is not equal to true, so that file is skipped.
                if (file.OperatingSystems?.Contains(detectedOperatingSystem.DsaId) == true)
                {
                    if (SecurityController.VerifyDownloadUrl(file.Url, sourceEnvironment))
                    {
                        logging.TraceInformation($"Picked {file.Name} for {softwareConfiguration.Id} ({softwareConfiguration.Name}) because OS tag matches local OS tag", typeof(SoftwareConfigurationHelper));
                        files.Add(file);
                    }
                    else
                    {
                        // A failed URL check drops only this file; other files that match the OS
                        // can still be picked.
                        logging.TraceWarning($"Skipped package {softwareConfiguration.Id} ({softwareConfiguration.Name}) because {file.Url} is not valid", typeof(SoftwareConfigurationHelper));
                    }
                }
            }

            // An empty result becomes null, so callers check for null rather than for an empty
            // list.
            return files.Count == 0 ? null : files;
        }

        /// <summary>
        /// Finds the correct file for the current system.
        /// </summary>
        /// <param name="files"></param>
        public static SoftwareConfigurationFile PickFile(IList<SoftwareConfigurationFile> files)
        {
            SoftwareConfigurationFile returnValue = null;

            // Counts the EXE and ZIP files to decide which preference branch applies. An empty
            // list gives 0 == 0 and takes the first branch, which returns null.
            var exeFiles = files.Where(f => f.FileExtension == FileExtensionType.EXE || f.FileExtension == FileExtensionType.ZIP).ToList();

            // if we have all exes or all zips
            if (exeFiles.Count == files.Count)
            {
                // find the exe we want
                foreach (SoftwareConfigurationFile file in files)
                {
                    // if no file has been picked, pick it
                    if (returnValue == null)
                    {
                        returnValue = file;
                    }
                    else
                    {
                        FileExtensionType oldFileExtensionType = returnValue.FileExtension;
                        FileExtensionType newFileExtensionType = file.FileExtension;

                        var shouldPickFile = false;

                        // If other file is exe, pick it. otherwise if the other file is zip and this one is zip, pick it.
                        if (oldFileExtensionType == FileExtensionType.EXE)
                        {
                            // When the current pick is an EXE, any later file replaces it. When it
                            // is a ZIP, only another ZIP does. So the last ZIP wins if there is
                            // one, and otherwise the last EXE. For example, [EXE, ZIP, EXE] ends
                            // on the ZIP.
                            shouldPickFile = true;
                        }
                        else if (oldFileExtensionType == FileExtensionType.ZIP && newFileExtensionType == FileExtensionType.ZIP)
                        {
                            shouldPickFile = true;
                        }

                        if (shouldPickFile)
                        {
                            returnValue = file;
                        }
                    }
                }
            }
            // fallback to some next ext: .MSI,.MSU,.CAB
            else
            {
                // This branch is taken when at least one file is neither EXE nor ZIP. An MSI pick
                // is replaced by any later file. An EXE pick is replaced by a later EXE or CAB. A
                // CAB pick is replaced only by a later CAB. Any other current type is kept. For
                // example, [MSI, EXE, ZIP] gives MSI, then EXE, and the ZIP does not replace the
                // EXE. [CAB, EXE, MSI] stays on CAB.
                foreach (SoftwareConfigurationFile file in files)
                {
                    // If return value is null then set
                    if (returnValue == null)
                    {
                        returnValue = file;
                    }
                    else
                    {
                        FileExtensionType oldFileExtensionType = returnValue.FileExtension;
                        FileExtensionType newFileExtensionType = file.FileExtension;

                        var shouldPickFile = false;

                        if (oldFileExtensionType == FileExtensionType.MSI)
                        {
                            shouldPickFile = true;
                        }
                        else if (oldFileExtensionType == FileExtensionType.EXE && (newFileExtensionType == FileExtensionType.EXE || newFileExtensionType == FileExtensionType.CAB))
                        {
                            shouldPickFile = true;
                        }
                        else if (oldFileExtensionType == FileExtensionType.CAB && newFileExtensionType == FileExtensionType.CAB)
                        {
                            shouldPickFile = true;
                        }

                        if (shouldPickFile)
                        {
                            returnValue = file;
                        }
                    }
                }
            }

            return returnValue;
        }

        public static bool IsComponentHardwareIdRegex(string componentHardwareId)
        {
            if (componentHardwareId == null)
            {
                throw new ArgumentNullException(nameof(componentHardwareId));
            }

            // Only * and ? make an id a wildcard pattern; every other character is matched
            // literally by CreateRegexFromComponentHardwareId.
            return componentHardwareId.Contains("*") || componentHardwareId.Contains("?");
        }

        public static bool IsHardwareIdRegexMatch(IEnumerable<string> hardwareIds, string hardwareIdRegex)
        {
            if (hardwareIds == null)
            {
                throw new ArgumentNullException(nameof(hardwareIds));
            }

            if (hardwareIdRegex == null)
            {
                throw new ArgumentNullException(nameof(hardwareIdRegex));
            }

            // The regex is built again on every call and matches without regard to case. A null
            // entry in hardwareIds makes IsMatch throw.
            Regex regex = new Regex(CreateRegexFromComponentHardwareId(hardwareIdRegex), RegexOptions.IgnoreCase);
            return hardwareIds.Any(hardwareId => regex.IsMatch(hardwareId));
        }

        public static string GetHardwareIdRegexMatch(IEnumerable<string> hardwareIds, string hardwareIdRegex)
        {
            if (hardwareIds == null)
            {
                throw new ArgumentNullException(nameof(hardwareIds));
            }

            if (hardwareIdRegex == null)
            {
                throw new ArgumentNullException(nameof(hardwareIdRegex));
            }

            Regex regex = new Regex(CreateRegexFromComponentHardwareId(hardwareIdRegex), RegexOptions.IgnoreCase);
            // Returns the first hardware id that matches, or null when none does.
            return hardwareIds.FirstOrDefault(hardwareId => regex.IsMatch(hardwareId));
        }

        public static string CreateRegexFromComponentHardwareId(string componentHardwareId)
        {
            if (componentHardwareId == null)
            {
                throw new ArgumentNullException(nameof(componentHardwareId));
            }

            // Escapes the whole id first, then turns the escaped \* into .* and \? into ., and
            // anchors both ends so the entire id must match. For example, PCI\VEN_ABCD&DEV_12?4*
            // becomes ^PCI\\VEN_ABCD&DEV_12.4.*$.
            return "^" + Regex.Escape(componentHardwareId).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }    
}
