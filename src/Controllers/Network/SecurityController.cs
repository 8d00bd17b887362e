using Intel.DSA.CommonCore.Enums;
using System;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    public static class SecurityController
    {
        /// <summary>
        /// A download URL is valid when it is a well-formed absolute https URL.
        /// </summary>
        public static bool VerifyDownloadUrl(string url, SourceEnvironment sourceEnvironment)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
