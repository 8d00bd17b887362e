using Intel.DSA.CommonCore.Helpers;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Installer that invoked the DSA installer (installer argument SOURCEINSTALLER, parsed by name);
    /// the description is its text in the user agent
    /// </summary>
    public enum TelemetryInvokedProgramName
    {
        [InstallationTelemetryDescription("dsa")]
        Dsa,

        [InstallationTelemetryDescription("msi")]
        Msi,

        [InstallationTelemetryDescription("integrationbridge")]
        IntegrationBridge,
    }
}
