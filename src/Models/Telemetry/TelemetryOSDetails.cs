/*
 * Describes the operating system for telemetry. The parameterless constructor reads the running
 * system's version, platform, service pack, bitness and culture names, and every string setter
 * passes its value through RemoveNewLines and then Truncate before storing it. XmlSerializer also
 * calls that constructor, so a deserialized object first holds the current system's values and
 * then takes those of the elements present in the XML.
 */
using Intel.DSA.CommonCore.Helpers;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// The operating system the telemetry comes from, filled from the running system when created
    /// </summary>
    public class TelemetryOSDetails
    {
        private string _version;
        /// <summary>
        /// A null value skips both helpers through ?. and is stored as null, which IsNullable
        /// writes as an element marked nil rather than leaving it out.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _platform;
        [XmlElement(IsNullable = true)]
        public string Platform
        {
            get
            {
                return _platform;
            }
            set
            {
                _platform = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _servicePack;
        [XmlElement(IsNullable = true)]
        public string ServicePack
        {
            get
            {
                return _servicePack;
            }
            set
            {
                // The service pack gets 40 as its Truncate limit, twice that of the other strings
                // here.
                _servicePack = value?.RemoveNewLines().Truncate(40);
            }
        }

        public bool Is64Bit { get; set; }

        private string _culture;
        [XmlElement(IsNullable = true)]
        public string Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                _culture = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _uiCulture;
        [XmlElement(IsNullable = true)]
        public string UICulture
        {
            get
            {
                return _uiCulture;
            }
            set
            {
                _uiCulture = value?.RemoveNewLines().Truncate(20);
            }
        }

        public TelemetryOSDetails()
        {
            var os = Environment.OSVersion;
            Version = os.Version.ToString();
            Platform = os.Platform.ToString();
            ServicePack = os.ServicePack;
            // This reports the operating system's bitness, so a 32-bit process on a 64-bit system
            // still sets true.
            Is64Bit = Environment.Is64BitOperatingSystem;
            Culture = CultureInfo.CurrentCulture.Name;
            UICulture = CultureInfo.CurrentUICulture.Name;
        }
    }
}
