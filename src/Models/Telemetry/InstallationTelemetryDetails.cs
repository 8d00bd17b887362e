using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Installation telemetry details given to the installer as arguments; null when not given
    /// </summary>
    public class InstallationTelemetryDetails
    {
        /// <summary>
        /// These are nullable so that an argument that was not given stays distinct from every enum
        /// value, including the default one.
        /// </summary>
        public SourceEnvironment? SourceEnvironment { get; set; }

        public TelemetryInvokedProgramName? InvokedProgramName { get; set; }

        public TelemetryRequestInitiator? RequestInitiator { get; set; }
    }
}
