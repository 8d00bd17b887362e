namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// The driver property WmiSearchController.GetDriverProperty reads from Win32_PnPSignedDriver.
    /// </summary>
    public enum WmiDriverProperty
    {
        DriverLocation,
        DriverDate,
        DriverModel,
        DriverProvider,
        DriverVersion,
    }
}
