namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Event log ids of the telemetry events, one per kind of event
    /// </summary>
    public enum TelemetryEventIds
    {
        AppInstall = 1000,
        AppUninstall = 1001,
        AppUpgrade = 1002,
        UpdateDownload = 1100,
        UpdateDownloadDevice = 1101,
        UpdateInstall = 1200,
        UpdateInstallDevice = 1201,
        Exception = 1300,
        Info = 1301,
    }
}
