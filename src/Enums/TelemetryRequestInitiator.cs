using Intel.DSA.CommonCore.Helpers;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// What started the installer action (installer argument SOURCEINSTALLERACTION, parsed by name);
    /// the description is its text in the user agent
    /// </summary>
    public enum TelemetryRequestInitiator
    {
        [InstallationTelemetryDescription("user")]
        User,

        [InstallationTelemetryDescription("autoupdate")]
        AutoUpdate,

        [InstallationTelemetryDescription("silent")]
        Silent,
    }
}
