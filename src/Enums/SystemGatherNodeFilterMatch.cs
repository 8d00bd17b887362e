namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// How a WMI instance filter compares a property value with the filter value (both ignore case).
    /// </summary>
    public enum SystemGatherNodeFilterMatch
    {
        Exact,
        /// <summary>
        /// Contains matches substrings, so it also accepts every exact match.
        /// </summary>
        Contains,
    }
}
