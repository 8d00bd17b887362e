namespace Intel.DSA.Common.Rules.Enums
{
    /// <summary>
    /// The languages of the user interface, by two-letter language name.
    /// </summary>
    public enum UserLanguage
    {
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
