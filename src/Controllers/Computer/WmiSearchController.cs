/*
 * Looks up WMI namespaces, classes, instances, properties and raw query results, and caches each
 * level so repeated lookups do not query WMI again. SearchProperty goes through SearchInstance to
 * SearchClass to SearchNamespace: namespaces are cached in _namespaces, and classes are cached in
 * each WmiNamespace's Classes dictionary. ExecuteWmiQuery runs a query text against a cached
 * namespace's ManagementScope and stores the result list in _queries. The remaining methods turn
 * property values into strings, read driver details from Win32_PnPSignedDriver, and rewrite
 * computer-system strings.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class WmiSearchController : LoggingBaseClass
    {
        /// <summary>
        /// Only SearchClass and ExecuteWmiQuery check this flag; SearchProperty and
        /// GetDriverProperty trace regardless of its value.
        /// </summary>
        public bool SuppressLogging { get; set; } = false;

        /// <summary>
        /// Default WMI Namespace
        /// </summary>
        public const string DEFAULT_NAMESPACE = @"root\CIMV2";

        /// <summary>
        /// NormalizeWmiPropertyValue returns this when a property, its value or its text is missing
        /// or whitespace.
        /// </summary>
        private const string BLANK_PROPERTY_VALUE = "";

        /// <summary>
        /// Cache the search WMI Namespaces
        /// </summary>
        private readonly Dictionary<string, WmiNamespace> _namespaces;

        /// <summary>
        /// Cache the search WMI Queries
        /// </summary>
        private readonly Dictionary<string, List<WmiInstance>> _queries;

        /// <summary>
        /// Used for errors caught while adding to the caches and while reading driver properties;
        /// the parameterless constructor supplies Global.Logging.
        /// </summary>
        private readonly ILogging _logging;

        /// <summary>
        /// For comparing OEM Placeholders
        /// </summary>
        private readonly string[] OemPlaceholders = new[]
        {
            "To Be Filled By O.E.M.",
            "System Manufacturer",
            "System Product Name",
        };

        /// <summary>
        /// Each controller gets its own empty caches, so two controllers query WMI separately for
        /// the same data.
        /// </summary>
        public WmiSearchController(ILogging logging)
        {
            _namespaces = new Dictionary<string, WmiNamespace>();
            _queries = new Dictionary<string, List<WmiInstance>>();

            _logging = logging;
        }

        public WmiSearchController() : this(Global.Logging)
        {

        }

        /// <summary>
        /// Keys use the dictionary's default comparer, which is case-sensitive, so "root\cimv2" and
        /// "root\CIMV2" become two cache entries. If the Add throws, the error is logged and the
        /// new namespace is still returned without being cached.
        /// </summary>
        public WmiNamespace SearchNamespace(string namespaceName)
        {
            if (_namespaces.ContainsKey(namespaceName))
            {
                return _namespaces[namespaceName];
            }

            WmiNamespace ns = new WmiNamespace(namespaceName);

            try
            {
                _namespaces.Add(namespaceName, ns);
            }
            catch (Exception ex)
            {
                _logging.TraceError(ex, GetType(), nameof(SearchNamespace));
            }

            return ns;
        }

        /// <summary>
        /// Search the CIMV2 namespace for the class.
        /// </summary>
        public WmiClass SearchClass(string className)
        {
            // Uses root\CIMV2 with no instance-name property, so the class key ends in ":".
            return SearchClass(DEFAULT_NAMESPACE, className);
        }

        public WmiClass SearchClass(string namespaceName, string className, string instanceNameProperty = null)
        {
            if (!SuppressLogging)
            {
                this.TraceMethodStart("namespaceName: " + namespaceName + ", className: " + className + ((instanceNameProperty != null) ? ", instanceNameProperty: " + instanceNameProperty : ""), nameof(SearchClass));
            }

            WmiNamespace ns = SearchNamespace(namespaceName);
            // A null property adds nothing after the colon, so Win32_BIOS with null gives
            // "Win32_BIOS:", while Win32_PnPSignedDriver with "DeviceID" gives
            // "Win32_PnPSignedDriver:DeviceID". The same class asked for with different
            // instance-name properties is therefore cached twice.
            string classKey = className + ":" + instanceNameProperty;
            if (ns.Classes.ContainsKey(classKey))
            {
                if (!SuppressLogging)
                {
                    this.TraceMethodEnd("Found cached WmiClass", nameof(SearchClass));
                }

                return ns.Classes[classKey];
            }

            // The class is built before it is cached, so it is still returned when the Add below
            // fails.
            WmiClass wc = new WmiClass(ns, className, _logging, instanceNameProperty);

            try
            {
                if (!ns.Classes.ContainsKey(classKey))
                {
                    ns.Classes.Add(classKey, wc);
                }
            }
            catch (Exception ex)
            {
                _logging.TraceError(ex, className, GetType(), nameof(SearchClass));
            }

            if (!SuppressLogging)
            {
                this.TraceMethodEnd("Created new WmiClass", nameof(SearchClass));
            }

            return wc;
        }
        
        /// <summary>
        /// Search a class then using the filter, filters out what was read to just the items that
        /// we want. Returns a WmiClass object with the filtered out collection containing
        /// the instances
        /// </summary>
        public WmiClass SearchClassWithInstanceFilter(string namespaceName, string className, string filterProperty, string filterValue, SystemGatherNodeFilterMatch filterMatch)
        {
            // This WmiClass is created on every call and never added to ns.Classes, so the
            // removals below do not change any class held in the cache.
            WmiClass wc = new WmiClass(SearchNamespace(namespaceName), className, _logging);
            // If either the filter property or the filter value is blank, every instance is
            // returned unfiltered.
            if (!string.IsNullOrWhiteSpace(filterProperty) && !string.IsNullOrWhiteSpace(filterValue))
            {
                if (wc?.Instances?.Count > 0)
                {
                    // The keys are copied first because removing entries from a Dictionary while
                    // enumerating its own Keys would throw.
                    List<string> removeList = new List<string>(wc.Instances.Keys);

                    foreach (string key in removeList)
                    {
                        WmiInstance wi = wc.Instance(key);
                        string foundValue = wi?.Property(filterProperty)?.Value?.ToString();
                        // Contains means a case-insensitive substring match, so "intel" keeps
                        // "Intel(R) UHD". Any other match value needs case-insensitive equality. A
                        // missing property gives a null foundValue; under Contains, null >= 0 is
                        // false, so that instance is removed either way.
                        bool keep = filterMatch switch
                        {
                            SystemGatherNodeFilterMatch.Contains => foundValue?.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0,
                            _ => string.Equals(foundValue, filterValue, StringComparison.OrdinalIgnoreCase),
                        };

                        if (!keep)
                        {
                            wc.Instances.Remove(key);
                        }
                    }
                }
            }

            return wc;
        }

        /// <summary>
        /// Returns null when the instance name is not a key of the class. It uses the class cached
        /// with no instance-name property.
        /// </summary>
        public WmiInstance SearchInstance(string namespaceName, string className, string instanceName)
        {
            WmiInstance wi = null;

            WmiClass wc = SearchClass(namespaceName, className);
            if (wc != null)
            {
                if (wc.Instances.ContainsKey(instanceName))
                {
                    wi = wc.Instances[instanceName];
                }
            }

            return wi;
        }

        /// <summary>
        /// Search the CIMV2 namespace for the property values.
        /// </summary>
        public WmiProperty SearchProperty(string className, string instanceName, string propertyName)
        {
            return SearchProperty(DEFAULT_NAMESPACE, className, instanceName, propertyName);
        }

        public WmiProperty SearchProperty(string namespaceName, string className, string instanceName, string propertyName)
        {
            // For Win32_ComputerSystem, the greedy pattern replaces everything from the first to
            // the last double quote in the trace text. For example, Name="ABC" is logged as
            // Name="XXXX". The lookup below still uses the unmasked instanceName.
            if (className == "Win32_ComputerSystem")
            {
                Regex rgx = new Regex("\".*\"", RegexOptions.IgnoreCase);
                string sanitizedInstanceName = rgx.Replace(instanceName, @"""XXXX""");
                this.TraceMethodStart("namespaceName: " + namespaceName + ", className: " + className + ", instanceName: " + sanitizedInstanceName + ", propertyName: " + propertyName, nameof(SearchProperty));
            }
            else
            {
                this.TraceMethodStart("namespaceName: " + namespaceName + ", className: " + className + ", instanceName: " + instanceName +
                    ", propertyName: " + propertyName, nameof(SearchProperty));
            }

            WmiProperty foundProperty = null;
            // Returns null if either the instance or the property named is absent.
            WmiInstance instance = SearchInstance(namespaceName, className, instanceName);
            if (instance != null)
            {
                if (instance.Properties.ContainsKey(propertyName))
                {
                    foundProperty = instance.Properties[propertyName];
                }
            }

            this.TraceMethodEnd("", nameof(SearchProperty));

            return foundProperty;
        }

        /// <summary>
        /// Search WMI for a query.
        /// </summary>
        public List<WmiInstance> ExecuteWmiQuery(string namespaceName, string queryString, string instanceNameProperty = null)
        {
            if (!SuppressLogging)
            {
                this.TraceMethodStart("namespaceName: " + namespaceName + ", queryString: " + queryString + ", instanceNameProperty: " + (instanceNameProperty ?? "null"), nameof(ExecuteWmiQuery));
            }

            List<WmiInstance> instances = null;
            // The key joins namespace, instance-name property and query. For example,
            // "root\CIMV2::SELECT * FROM Win32_BIOS" is the key when the property is null, so the
            // same query with a different property is cached separately.
            string queryKey = namespaceName + ":" + instanceNameProperty + ":" + queryString;

            if (_queries.ContainsKey(queryKey))
            {
                instances = _queries[queryKey];
            }
            else
            {
                WmiNamespace ns = SearchNamespace(namespaceName);
                if (ns != null)
                {
                    ObjectQuery oq = new ObjectQuery(queryString);
                    using (ManagementObjectSearcher mos = new ManagementObjectSearcher(ns.ManagementScope, oq))
                    {
                        using ManagementObjectCollection moc = mos.Get();
                        // An empty result leaves instances null and is not cached, so the next
                        // call with the same key queries WMI again.
                        if (moc.Count > 0)
                        {
                            instances = new List<WmiInstance>();
                            foreach (ManagementBaseObject mbo in moc)
                            {
                                // Items that are not ManagementObject are skipped.
                                if (mbo is ManagementObject mo)
                                {
                                    WmiInstance instance = new WmiInstance(mo, _logging, instanceNameProperty);
                                    instances.Add(instance);
                                }
                            }

                            try
                            {
                                if (!_queries.ContainsKey(queryKey))
                                {
                                    _queries.Add(queryKey, instances);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logging.TraceError(ex, queryString, GetType(), nameof(ExecuteWmiQuery));
                            }
                        }
                    }
                }
            }

            if (!SuppressLogging)
            {
                this.TraceMethodEnd("", nameof(ExecuteWmiQuery));
            }

            // Callers must handle null. A cached result is the same list object stored in
            // _queries, so changing it changes the cache for later calls.
            return instances;
        }

        /// <summary>
        /// A null property, a null value or whitespace-only text yields "". Other values are
        /// returned as ToString() output without trimming, so " x " stays " x ".
        /// </summary>
        public string NormalizeWmiPropertyValue(WmiProperty wmiProperty)
        {
            string result = wmiProperty?.Value?.ToString();
            if (string.IsNullOrWhiteSpace(result))
            {
                // note that in this case we return an empty string which is needed for 
                // REG_SZ Registry values that should remain blank since null is not a
                // valid value for a REG_SZ
                result = BLANK_PROPERTY_VALUE;
            }

            return result;
        }

        /// <summary>
        /// Returns null for a blank deviceId, when an exception is caught, or for an enum value
        /// outside the five cases. If the device or property is missing, Normalize turns that into
        /// "".
        /// </summary>
        public string GetDriverProperty(string deviceId, WmiDriverProperty wmiDriverProperty)
        {
            this.TraceMethodStart($"deviceId: {deviceId}, wmiDriverProperty: {wmiDriverProperty}", nameof(GetDriverProperty));

            string result = null;

            if (!string.IsNullOrWhiteSpace(deviceId))
            {
                try
                {
                    // Keying instances by DeviceID lets the deviceId passed in be used directly as
                    // the instance key. Repeated calls reuse the one cached class.
                    WmiClass wcPnpSignedDriver = SearchClass(WmiSearchController.DEFAULT_NAMESPACE, @"Win32_PnPSignedDriver", "DeviceID");
                    WmiInstance wiPnpSignedDriver = wcPnpSignedDriver?.Instance(deviceId);

                    switch (wmiDriverProperty)
                    {
                        case WmiDriverProperty.DriverLocation:
                            result = NormalizeWmiPropertyValue(wiPnpSignedDriver?.Property("Location"));
                            break;

                        case WmiDriverProperty.DriverDate:
                            result = NormalizeWmiPropertyValue(wiPnpSignedDriver?.Property("DriverDate"));
                            break;

                        case WmiDriverProperty.DriverModel:
                            result = NormalizeWmiPropertyValue(wiPnpSignedDriver?.Property("DriverName"));
                            break;

                        case WmiDriverProperty.DriverProvider:
                            result = NormalizeWmiPropertyValue(wiPnpSignedDriver?.Property("DriverProviderName"));
                            break;

                        case WmiDriverProperty.DriverVersion:
                            result = NormalizeWmiPropertyValue(wiPnpSignedDriver?.Property("DriverVersion"));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _logging.TraceError(ex, GetType(), nameof(GetDriverProperty));
                }
            }

            this.TraceMethodEnd(result, nameof(GetDriverProperty));

            return result;
        }

        /// <summary>
        /// Any placeholder found as a case-insensitive substring makes the result null. For
        /// example, "To be filled by O.E.M. Board" becomes null, and input with no placeholder is
        /// returned unchanged.
        /// </summary>
        public string FixOemPlaceholders(string input)
        {
            var result = input;

            if (input is not null)
            {
                foreach (var placeholder in OemPlaceholders)
                {
                    if (input.ToLowerInvariant().Contains(placeholder.ToLowerInvariant()))
                    {
                        result = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces every case-insensitive occurrence, so "INTEL CORPORATION" becomes "Intel" and
        /// "Intel Corporation Ltd" becomes "Intel Ltd".
        /// </summary>
        public string FixIntelCorporation(string input)
        {
            var result = input;

            if (input is not null)
            {
                if (input.ToLowerInvariant().Contains("intel corporation"))
                {
                    result = Regex.Replace(input, "Intel Corporation", "Intel", RegexOptions.IgnoreCase);
                }
            }

            return result;
        }

        /// <summary>
        /// The prefix check is case-sensitive, so "NUC8i7BEH" becomes "NUC" but "nuc8" is left as
        /// it is.
        /// </summary>
        public string FixNucNaming(string input)
        {
            var result = input;

            if (input is not null)
            {
                if (input.StartsWith("NUC", false, CultureInfo.InvariantCulture))
                {
                    result = "NUC";
                }
            }

            return result;
        }

        /// <summary>
        /// Placeholders are checked first so that a null result passes through the next two steps
        /// unchanged. For example, "NUC Intel Corporation" becomes "NUC Intel" and then "NUC",
        /// while "Intel Corporation NUC" becomes "Intel NUC" and stays that way because it no
        /// longer starts with NUC.
        /// </summary>
        public string FixComputerSystemValue(string input)
        {
            return FixNucNaming(FixIntelCorporation(FixOemPlaceholders(input)));
        }
    }
}
