using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// The applications and devices of the system, saved as the DSA snapshot
    /// </summary>
    [XmlRoot("DSASnapshot", Namespace = "https://www.intel.com")]
    public class TelemetrySnapshot : TelemetryBase
    {
        public List<TelemetryApplicationDetails> Applications { get; set; }

        public List<TelemetryDeviceDetails> Devices { get; set; }

        /// <summary>
        /// Both lists start empty, not null, so callers can add applications and devices directly.
        /// </summary>
        public TelemetrySnapshot()
        {
            Applications = new List<TelemetryApplicationDetails>();
            Devices = new List<TelemetryDeviceDetails>();
        }
    }
}
