using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using System.Collections.Generic;
using System.Management;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class WmiInstance
    {
        /// <summary>
        /// WMI class to which this instance belongs
        /// </summary>
        public WmiClass Class { get; }

        /// <summary>
        /// Name of this instance
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Set of key/value pairs making up th object properties
        /// </summary>
        public Dictionary<string, WmiProperty> Properties { get; }

        /// <summary>
        /// ManagementObject from which this instance was created
        /// </summary>
        public ManagementObject ManagementObject { get; }

        public WmiInstance(WmiClass wmiClass, ManagementObject managementObject, ILogging logging, string instanceNameProperty = null)
           : this(managementObject, logging, instanceNameProperty)
        {
            Class = wmiClass;
        }

        public WmiInstance(ManagementObject managementObject, ILogging logging, string instanceNameProperty = null)
        {
            Properties = new Dictionary<string, WmiProperty>();
            ManagementObject = managementObject;
            Name = managementObject.Path.RelativePath;

            foreach (PropertyData propertyData in ManagementObject.Properties)
            {
                WmiProperty property = new WmiProperty(propertyData);
                try
                {
                    Properties.Add(property.Name, property);
                }
                catch (System.Exception ex)
                {
                    logging.TraceError(ex, property.Name, GetType(), ".ctor");
                }

                // This is a bit sneaky. We set the name of the instance
                // based on the value of a certain property
                if (property.Name == instanceNameProperty)
                {
                    if (property.Value != null)
                    {
                        Name = property.Value.ToString();
                    }
                }
            }
        }
        public WmiInstance() { }

        /// <summary>
        /// Gets the property with the given name. 
        /// </summary>
        /// <param name="propertyName">Name of the property to find</param>
        /// <returns>WmiProperty with the given name, or null</returns>
        public WmiProperty Property(string propertyName)
        {
            if (Properties.ContainsKey(propertyName))
            {
                return Properties[propertyName];
            }
            return null;
        }
    }
}
