using System;

namespace Intel.DSA.Common.Helpers
{
    public static class InstallationHelpers
    {
        /// <summary>
        /// The value of the installer argument NAME=value whose name matches <paramref name="argName"/>
        /// without regard to case; null when absent
        /// </summary>
        public static string GetArgValue(string argName, string[] args)
        {
            foreach (var arg in args)
            {
                var separator = arg.IndexOf('=');
                // separator > 0 skips arguments that begin with '=', so an empty name never
                // matches; the first matching argument wins.
                if (separator > 0 && string.Equals(arg.Substring(0, separator), argName, StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring(separator + 1);
                }
            }

            return null;
        }
    }
}
