using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Program sending installation telemetry; the description is its product token in the user agent
    /// </summary>
    public enum TelemetryProgramName
    {
        [Description("DSAInstaller")]
        DsaInstaller,

        [Description("DSAService")]
        DsaService,

        [Description("DSATray")]
        DsaTray,
    }
}
