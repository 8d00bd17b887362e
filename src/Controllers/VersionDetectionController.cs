/*
 * Looks up an installed product's version through a replaceable function that, by default, queries
 * MsiController. Only the ProductUpgradeCode detection type is handled: the query must parse as a
 * GUID, which is tried first as an upgrade code and then as a product code. Any other type, an
 * unparseable GUID or no match gives null.
 */
using DSAClientCore.Interfaces;
using DSAClientCore.Models;
using Microsoft.Win32;
using System;
using System.Runtime;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class VersionDetectionController : IVersionDetection
    {
        private readonly CommonCore.Interfaces.ILogging _logging;
        private readonly CommonCore.Interfaces.IRegistry _registry;

        private class RegistryQuery
        {
            public RegistryHive Hive { get; set; }
            public string Key { get; set; }
            public string ValueName { get; set; }

            public RegistryQuery(RegistryHive hive, string key, string valueName)
            {
                Hive = hive;
                Key = key;
                ValueName = valueName;
            }
        }

        /// <summary>
        /// Starts as GetVersionRegistry. SetGetVersion can swap it, and GetVersion always calls
        /// whatever it currently holds.
        /// </summary>
        Func<DetectionType, string, string> _getVersion;

        public VersionDetectionController(CommonCore.Interfaces.ILogging logging, CommonCore.Interfaces.IRegistry registry)
        {
            _getVersion = GetVersionRegistry;
            _logging = logging;
            _registry = registry;
        }

        public string GetVersion(DetectionType detectionType, string query)
        {
            return _getVersion(detectionType, query);
        }
        private string GetVersionRegistry(DetectionType detectionType, string query)
        {
            _logging.TraceInformation($"detectionType: {detectionType}, query: {query}", GetType(), nameof(GetVersionRegistry));

            switch (detectionType)
            {
                case DetectionType.ProductUpgradeCode:

                    Guid productUpgradeCode;
                    try
                    {
                        // new Guid throws on null or malformed text, and the bare catch turns
                        // either case into a logged null.
                        productUpgradeCode = new Guid(query);
                    }
                    catch
                    {
                        _logging.TraceError($"{query} is not a valid GUID", GetType(), nameof(GetVersionRegistry));
                        return null;
                    }

                    // A failed or empty upgrade-code lookup is not final: control falls through to
                    // try the same GUID as a product code.
                    try
                    {
                        string version = new MsiController(_logging).GetVersionFromUpgradeCode(productUpgradeCode, _registry);
                        if (version != null)
                        {
                            _logging.TraceInformation("Version (upgrade code): " + version, GetType(), nameof(GetVersionRegistry));
                            return version;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logging.TraceError($"Failed to get version for {query} as UpgradeCode", ex, GetType(), nameof(GetVersionRegistry));
                    }

                    try
                    {
                        string productCodeVersion = new MsiController(_logging).GetVersionFromProductCode(productUpgradeCode, _registry);
                        if (productCodeVersion != null)
                        {
                            _logging.TraceInformation("Version (product code): " + productCodeVersion, GetType(), nameof(GetVersionRegistry));
                            return productCodeVersion;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A product-code exception ends the lookup at once, whereas a null result
                        // breaks out to the shared none-found log below.
                        _logging.TraceError($"Failed to get version for {query}", ex, GetType(), nameof(GetVersionRegistry));
                        return null;
                    }
                    break;
                // Detection types other than ProductUpgradeCode are not looked up and always reach
                // the none-found result.
                default:
                    break;
            }

            _logging.TraceInformation($"Version: none found/not installed", GetType(), nameof(GetVersionRegistry));
            return null;
        }

        /// <summary>
        /// Sets the GetVersion function.
        /// </summary>
        public void SetGetVersion(Func<DetectionType, string, string> getVersion)
        {
            // Replaces the lookup for every later GetVersion call on this instance.
            _getVersion = getVersion;
        }
    }
}
