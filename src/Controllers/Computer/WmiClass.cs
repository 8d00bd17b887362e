using Intel.DSA.CommonCore.Interfaces;
using System.Collections.Generic;
using System.Management;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class WmiClass 
    {
        /// <summary>
        /// The WMI namespace to which this class belongs
        /// </summary>
        public WmiNamespace Namespace { get; }

        /// <summary>
        /// Name of this class
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Instances (instantiated objects) of this WMI class
        /// </summary>
        public Dictionary<string, WmiInstance> Instances { get; }

        /// <summary>
        /// Query for this class
        /// </summary>
        public SelectQuery SelectQuery { get; }

        /// <summary>
        /// Enumerates every instance of the class at construction, so Instances is a snapshot and
        /// is not refreshed later.
        /// </summary>
        public WmiClass(WmiNamespace wmiNamespace, string className, ILogging logging, string instanceNameProperty = null)
        {
            Namespace = wmiNamespace;
            Name = className;
            Instances = new Dictionary<string, WmiInstance>();
            SelectQuery = new SelectQuery(className);

            using (var searcher = new ManagementObjectSearcher(Namespace.ManagementScope, SelectQuery))
            {
                using ManagementObjectCollection moCollection = searcher.Get();
                foreach (ManagementBaseObject mo in moCollection)
                {
                    // Results that are not ManagementObject instances are skipped.
                    ManagementObject managementObject = mo as ManagementObject;
                    if (managementObject != null)
                    {
                        WmiInstance instance = new WmiInstance(this, managementObject, logging, instanceNameProperty);
                        // On a repeated instance name the first instance is kept and later ones
                        // are only logged, since Add would throw on a duplicate key.
                        if (!Instances.ContainsKey(instance.Name))
                        {
                            Instances.Add(instance.Name, instance);
                        }
                        else
                        {
                            logging.TraceError($"Duplicate instance name key {instance.Name} in {className}", GetType(), ".ctor");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Leaves Namespace, Instances and SelectQuery null.
        /// </summary>
        public WmiClass() { }

        /// <summary>
        /// Gets an instance from this WMI class by name
        /// </summary>
        /// <param name="instanceName">Name of the instance to get</param>
        /// <returns>WmiInstance with the given name</returns>
        public WmiInstance Instance(string instanceName)
        {
            // Returns null rather than throwing when no instance has the given name.
            if (Instances.ContainsKey(instanceName))
            {
                return Instances[instanceName];
            }
            return null;
        }
    }
}
