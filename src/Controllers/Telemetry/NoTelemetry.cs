/*
 * Implements ITelemetryWriter with empty methods, so any event or snapshot passed to it is dropped
 * with no side effect and no error.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Telemetry writer that drops everything
    /// </summary>
    public class NoTelemetry : ITelemetryWriter
    {
        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId)
        {
        }

        public void WriteSnapshot(string snapshot, bool secureDirectory)
        {
        }
    }
}
