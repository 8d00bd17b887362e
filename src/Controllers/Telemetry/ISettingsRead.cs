using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Read access to the settings that telemetry depends on
    /// </summary>
    public interface ISettingsRead
    {
        bool GetDataEnvironmentFlag();

        SourceEnvironment GetSourceEnvironment();
    }
}
