// Stand-in for Windows WMI (System.Management), used when not on Windows:
// the repository file (path in DSA_WMI_REPOSITORY, read at each query) that stands for the WMI service.
//
// <repository>
//   <namespace name="root\CIMV2">
//     <class name="Win32_ComputerSystem">
//       <instance>
//         <property name="Name" key="true">PC1</property>
//         <property name="Manufacturer">Intel Corporation</property>
//         <property name="PrimaryOwnerContact" />            (no text: null)
//       </instance>
//     </class>
//   </namespace>
// </repository>
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace System.Management
{
    internal class Repository
    {
        public const string EnvironmentVariable = "DSA_WMI_REPOSITORY";

        private readonly XmlElement _root;

        private Repository(XmlElement root)
        {
            _root = root;
        }

        public static Repository Load()
        {
            string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrEmpty(path))
            {
                throw new ManagementException($"No WMI repository: the environment variable {EnvironmentVariable} is not set");
            }
            if (!File.Exists(path))
            {
                throw new ManagementException($"No WMI repository: {path} (from {EnvironmentVariable}) does not exist");
            }

            // WMI values may hold any character, such as the control characters of some firmware strings:
            // the file writes them as character references (&#x1;)
            XmlDocument document = new XmlDocument();
            try
            {
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { CheckCharacters = false }))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException ex)
            {
                throw new ManagementException($"The WMI repository {path} is not valid XML: {ex.Message}", ex);
            }
            return new Repository(document.DocumentElement);
        }

        /// <summary>
        /// The instances of the query's class in the namespace that pass every test of its WHERE.
        /// </summary>
        public List<ManagementObject> Select(string namespaceName, WqlQuery query)
        {
            XmlElement ns = Child(_root, "namespace", namespaceName)
                ?? throw new ManagementException("Invalid namespace");
            XmlElement cls = Child(ns, "class", query.ClassName)
                ?? throw new ManagementException("Invalid class");
            string className = cls.GetAttribute("name");

            List<List<XmlElement>> instances = cls.ChildNodes.OfType<XmlElement>()
                .Where(e => e.Name == "instance")
                .Select(e => e.ChildNodes.OfType<XmlElement>().Where(p => p.Name == "property").ToList())
                .ToList();

            // As WMI does, a WHERE on a property the class does not have is an invalid query
            foreach (KeyValuePair<string, string> condition in query.Conditions)
            {
                if (instances.Count > 0 && !instances.Any(properties => Find(properties, condition.Key) != null))
                {
                    throw new ManagementException("Invalid query");
                }
            }

            List<ManagementObject> result = new List<ManagementObject>();
            foreach (List<XmlElement> properties in instances)
            {
                bool matches = query.Conditions.All(condition =>
                {
                    string value = ValueOf(Find(properties, condition.Key));
                    return value != null && string.Equals(value, condition.Value, StringComparison.OrdinalIgnoreCase);
                });

                if (matches)
                {
                    List<PropertyData> data = properties
                        .Select(p => new PropertyData(p.GetAttribute("name"), ValueOf(p)))
                        .ToList();
                    result.Add(new ManagementObject(RelativePath(className, properties), data));
                }
            }
            return result;
        }

        /// <summary>
        /// Class.Key="value", keys in alphabetical order joined by commas, backslashes and quotes escaped;
        /// empty for a class without keys.
        /// </summary>
        private static string RelativePath(string className, List<XmlElement> properties)
        {
            List<XmlElement> keys = properties
                .Where(p => string.Equals(p.GetAttribute("key"), "true", StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.GetAttribute("name"), StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (keys.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder path = new StringBuilder(className).Append('.');
            for (int i = 0; i < keys.Count; i++)
            {
                string value = ValueOf(keys[i])
                    ?? throw new ManagementException($"The WMI repository has a {className} instance whose key {keys[i].GetAttribute("name")} has no value");
                if (i > 0)
                {
                    path.Append(',');
                }
                path.Append(keys[i].GetAttribute("name"))
                    .Append("=\"")
                    .Append(value.Replace("\\", "\\\\").Replace("\"", "\\\""))
                    .Append('"');
            }
            return path.ToString();
        }

        private static XmlElement Child(XmlElement parent, string elementName, string name)
        {
            return parent?.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(e => e.Name == elementName && string.Equals(e.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        private static XmlElement Find(List<XmlElement> properties, string name)
        {
            return properties.FirstOrDefault(p => string.Equals(p.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        private static string ValueOf(XmlElement property)
        {
            if (property == null)
            {
                return null;
            }
            string text = property.InnerText;
            return text.Length == 0 ? null : text;
        }
    }
}
