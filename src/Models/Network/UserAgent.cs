using System.Linq;

namespace Intel.DSA.CommonCore.Models.Network
{
    /// <summary>
    /// The User-Agent of installation telemetry requests:
    /// ProgramName/ProgramVersion (InstallationId; InvokedProgram; RequestInitiator; InstalledDsaVersion),
    /// absent parts left out
    /// </summary>
    public class UserAgent
    {
        public string ProgramName { get; set; }

        public string ProgramVersion { get; set; }

        public string InstallationId { get; set; }

        public string InvokedProgram { get; set; }

        public string RequestInitiator { get; set; }

        public string InstalledDsaVersion { get; set; }

        public override string ToString()
        {
            // Null or empty parts are dropped, so no empty "; ;" slots appear. With ProgramName
            // "App", ProgramVersion "1.0", InstallationId "abc" and RequestInitiator "ui" the
            // result is "App/1.0 (abc; ui)". With no parts it is "App/1.0 ()".
            var comments = new[] { InstallationId, InvokedProgram, RequestInitiator, InstalledDsaVersion }.Where(comment => !string.IsNullOrEmpty(comment));
            return $"{ProgramName}/{ProgramVersion} ({string.Join("; ", comments)})";
        }
    }
}
