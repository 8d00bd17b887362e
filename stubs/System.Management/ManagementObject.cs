// Stand-in for Windows WMI (System.Management), used when not on Windows:
// a WMI instance with its relative path and its property values.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; }

        internal ManagementBaseObject(List<PropertyData> properties)
        {
            Properties = new PropertyDataCollection(properties);
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementPath Path { get; }

        internal ManagementObject(string relativePath, List<PropertyData> properties)
            : base(properties)
        {
            Path = new ManagementPath(relativePath);
        }
    }

    public class ManagementPath
    {
        /// <summary>
        /// Class.Key="value" (keys joined by commas); empty for an instance of a class without keys.
        /// </summary>
        public string RelativePath { get; }

        internal ManagementPath(string relativePath)
        {
            RelativePath = relativePath;
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _properties;

        internal PropertyDataCollection(List<PropertyData> properties)
        {
            _properties = properties;
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }

    public class PropertyData
    {
        public string Name { get; }

        /// <summary>
        /// The value as the repository gives it (text), or null.
        /// </summary>
        public object Value { get; }

        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
