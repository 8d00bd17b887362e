using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// The services shared by the whole process. The program sets them up at start.
    /// </summary>
    public static class Global
    {
        public static ILogging Logging { get; set; }

        public static IRegistry Registry { get; set; }

        public static ITelemetry Telemetry { get; set; }

        /// <summary>
        /// Source of the entries written to the event log; DSAService when not set.
        /// </summary>
        public static string EventLogSource { get; set; }
    }
}
