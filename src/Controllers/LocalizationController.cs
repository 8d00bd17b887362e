using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Globalization;

namespace Intel.DSA.CommonCore.Controllers
{
    public class LocalizationController : ILocalization
    {
        /// <summary>
        /// Maps the system's user interface culture to a user language, en when it has none.
        /// </summary>
        public UserLanguage GetUserLanguageFromSystemDefault()
        {
            string languageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (Enum.TryParse(languageName, true, out UserLanguage userLanguage))
            {
                return userLanguage;
            }

            return UserLanguage.en;
        }
    }
}
