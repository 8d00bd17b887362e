using Intel.DSA.CommonCore.Helpers;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Action of an installation telemetry request; the description is its path segment
    /// </summary>
    public enum TelemetryAction
    {
        [InstallationTelemetryDescription("install")]
        Install,

        [InstallationTelemetryDescription("uninstall")]
        Uninstall,

        [InstallationTelemetryDescription("upgrade")]
        Upgrade,
    }
}
