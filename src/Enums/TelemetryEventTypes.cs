namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Kind of an exception telemetry event
    /// </summary>
    public enum TelemetryEventTypes
    {
        Exception,
        Info,
    }
}
