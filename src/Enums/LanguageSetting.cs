namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// The language chosen in the settings; undefined when none was chosen.
    /// </summary>
    public enum LanguageSetting
    {
        /// <summary>
        /// undefined is 0, so an unset field reads as undefined.
        /// </summary>
        undefined,
        en,
        de,
        es,
        fr,
        it,
        ja,
        ko,
        pl,
        pt,
        ru,
        tr,
        zh,
    }
}
