// Stand-in for Windows WMI (System.Management), used when not on Windows:
// the WMI namespace a query runs in, e.g. root\CIMV2 (no connection is made).
namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The namespace name without the server part and with backslashes, e.g. root\CIMV2.
        /// </summary>
        internal string NamespaceName { get; }

        /// <summary>
        /// A namespace path, e.g. root\CIMV2 or \\.\root\CIMV2.
        /// </summary>
        public ManagementScope(string path)
        {
            string name = (path ?? string.Empty).Replace('/', '\\');
            if (name.StartsWith(@"\\", StringComparison.Ordinal))
            {
                // Server ignored here; WMI would query that machine.
                int serverEnd = name.IndexOf('\\', 2);
                name = serverEnd < 0 ? string.Empty : name.Substring(serverEnd + 1);
            }
            NamespaceName = name.Length == 0 ? @"root\CIMV2" : name;
        }
    }
}
