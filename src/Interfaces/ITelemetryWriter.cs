using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Where telemetry goes: events (event-safe XML with its event id) and the snapshot document
    /// </summary>
    public interface ITelemetryWriter
    {
        void WriteEvent(string eventData, TelemetryEventIds telemetryEventId);

        void WriteSnapshot(string snapshot, bool secureDirectory);
    }
}
