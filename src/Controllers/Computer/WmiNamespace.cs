using System.Collections.Generic;
using System.Management;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class WmiNamespace
    {
        /// <summary>
        /// Name (with path) of namespace
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// WMI classes with respect to this namespace
        /// </summary>
        public Dictionary<string, WmiClass> Classes { get; }

        /// <summary>
        /// Management scope for this namespace
        /// </summary>
        public ManagementScope ManagementScope { get; }

        public WmiNamespace(string namespaceName = @"root\CIMV2")
        {
            Name = namespaceName;
            Classes = new Dictionary<string, WmiClass>();
            ManagementScope = new ManagementScope(namespaceName);
        }
    }
}
