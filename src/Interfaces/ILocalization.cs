using Intel.DSA.Common.Rules.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ILocalization
    {
        /// <summary>
        /// The user language of the system's user interface culture
        /// </summary>
        UserLanguage GetUserLanguageFromSystemDefault();
    }
}
