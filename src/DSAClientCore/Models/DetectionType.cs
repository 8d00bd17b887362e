namespace DSAClientCore.Models
{
    /// <summary>
    /// How the installed state of a package component is detected
    /// </summary>
    public enum DetectionType
    {
        Driver,
        Program,
        File,
        /// <summary>
        /// Selects how GetVersion reads its query string.
        /// </summary>
        ProductUpgradeCode,
    }
}
