/*
 * Serves as the XML root element DSAEvent in the given namespace, carrying the OS details and a
 * DSAVersion string normalized like the other telemetry strings.
 */
using Intel.DSA.CommonCore.Helpers;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    [XmlRoot("DSAEvent", Namespace = "https://www.intel.com")]
    public class TelemetryBase
    {
        public TelemetryOSDetails OS { get; set; }

        private string _dsaVersion;
        [XmlElement(IsNullable = true)]
        public string DSAVersion
        {
            get
            {
                return _dsaVersion;
            }
            set
            {
                _dsaVersion = value?.RemoveNewLines().Truncate(20);
            }
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one leaves OS and DSAVersion null.
        /// </summary>
        public TelemetryBase()
        {

        }

        public TelemetryBase(string version) : this()
        {
            OS = new TelemetryOSDetails();
            // Assigning through the property runs its RemoveNewLines and Truncate(20)
            // normalization.
            DSAVersion = version;
        }
    }
}
