namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// The backend environment the product works against.
    /// </summary>
    public enum SourceEnvironment
    {
        PROD,
        DEV,
        INT,
        CERT1,
        /// <summary>
        /// Lower-case alias, so a case-sensitive parse of "prod" still yields PROD.
        /// </summary>
        prod = PROD,
    }
}
