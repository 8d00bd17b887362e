using Intel.DSA.CommonCore.Helpers;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Resource of an installation telemetry request; the description is its path segment
    /// </summary>
    public enum TelemetryResource
    {
        [InstallationTelemetryDescription("dsa")]
        Dsa,
    }
}
