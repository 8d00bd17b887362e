namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// The kind of build running: development, beta or production
    /// </summary>
    public interface IBuildKind
    {
        bool IsDevBuild();

        bool IsBetaBuild();

        bool IsProdBuild();
    }
}
