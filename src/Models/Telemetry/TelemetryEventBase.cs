using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// A telemetry event: written to the event log with its EventId
    /// </summary>
    public class TelemetryEventBase : TelemetryBase
    {
        public TelemetryEventIds EventId { get; set; }

        /// <summary>
        /// The derived event types need this for XML deserialization. EventId stays at the enum
        /// default until a derived constructor or the XML sets it.
        /// </summary>
        public TelemetryEventBase()
        {
        }

        public TelemetryEventBase(TelemetryEventIds eventId, string version) : base(version)
        {
            EventId = eventId;
        }
    }
}
