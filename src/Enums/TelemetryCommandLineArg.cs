using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Installer arguments carrying installation telemetry details; the description is the argument name
    /// </summary>
    public enum TelemetryCommandLineArg
    {
        [Description("SOURCEENVIRONMENT")]
        SourceEnvironment,

        [Description("SOURCEINSTALLER")]
        SourceInstaller,

        [Description("SOURCEINSTALLERACTION")]
        SourceInstallerAction,
    }
}
