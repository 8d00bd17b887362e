namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Result of a file or directory safety check. Safe, SafeFile, SafeDirectory and FileSafe are one value.
    /// </summary>
    public enum PathSafetyEnum
    {
        Safe,
        /// <summary>
        /// Aliases of Safe: comparing with SafeFile or SafeDirectory tests the same value, 0.
        /// </summary>
        SafeFile = Safe,
        SafeDirectory = Safe,
        FileSafe = Safe,
        DirectoryPathUsedForFile,
        FilePathUsedForDirectory,
        FileHasSymLinkOrJunction,
        HasSymLinkOrJunction,
        HasHardLink,
        Error,
    }
}
