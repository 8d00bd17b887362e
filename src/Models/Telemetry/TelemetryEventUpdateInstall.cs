using Intel.DSA.CommonCore.Enums;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// The install of an update: this event carries the update without its devices,
    /// and SubEvents one event per device of the update, so that each stays within the event size limit
    /// </summary>
    [XmlRoot("DSAEvent", Namespace = "https://www.intel.com")]
    public class TelemetryEventUpdateInstall : TelemetryEventBase
    {
        public TelemetryUpdateDetails Update { get; set; }

        /// <summary>
        /// Not serialized: each sub-event is sent as an event of its own.
        /// </summary>
        [XmlIgnore]
        public List<TelemetryEventUpdateInstall> SubEvents { get; set; }

        public TelemetryEventUpdateInstall()
        {
            EventId = TelemetryEventIds.UpdateInstall;
            SubEvents = new List<TelemetryEventUpdateInstall>();
        }

        public TelemetryEventUpdateInstall(TelemetryUpdateDetails details, string dsaVersion) : base(TelemetryEventIds.UpdateInstall, dsaVersion)
        {
            // The parent carries the update with an empty device list, so devices go out only in
            // the sub-events.
            Update = details.CopyWithDevices(new TelemetryDeviceDetails[0]);
            SubEvents = new List<TelemetryEventUpdateInstall>();
            if (details.Devices == null)
            {
                return;
            }

            // Null devices are skipped, so three devices with one null give two sub-events. A null
            // Devices list gives none.
            foreach (var device in details.Devices)
            {
                if (device == null)
                {
                    continue;
                }

                // Each sub-event takes OS and DSAVersion from this event, so it reports the same
                // values as the parent, under the per-device event id.
                SubEvents.Add(new TelemetryEventUpdateInstall
                {
                    EventId = TelemetryEventIds.UpdateInstallDevice,
                    OS = OS,
                    DSAVersion = DSAVersion,
                    Update = details.CopyWithDevices(new[] { device }),
                });
            }
        }
    }
}
