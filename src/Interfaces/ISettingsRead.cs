using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Read access to the product's settings and folders
    /// </summary>
    public interface ISettingsRead
    {
        bool GetDataEnvironmentFlag();

        SourceEnvironment GetSourceEnvironment();

        string GetDsaDirectory();

        string GetDsaServiceLogDirectory();

        string GetDsaLocalLogDirectory();

        string GetDsaInstallsLogDirectory();
    }
}
