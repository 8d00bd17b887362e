using System;

namespace Intel.DSA.Common.Helpers
{
    public static class InstallationHelpers
    {
        /// <summary>
        /// The value of the installer argument NAME=value whose name matches <paramref name="argName"/>
        /// without regard to case (surrounding quotes removed); null when absent
        /// </summary>
        public static string GetArgValue(string argName, string[] args)
        {
            if (string.IsNullOrEmpty(argName) || args == null)
            {
                return null;
            }

            foreach (var arg in args)
            {
                if (arg == null)
                {
                    continue;
                }

                var separator = arg.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                var name = arg.Substring(0, separator).Trim();
                if (!string.Equals(name, argName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var value = arg.Substring(separator + 1).Trim();
                if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                {
                    value = value.Substring(1, value.Length - 2);
                }

                return value;
            }

            return null;
        }
    }
}
