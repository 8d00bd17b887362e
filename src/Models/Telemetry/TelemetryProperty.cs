/*
 * Holds one telemetry name and value pair whose setters strip new lines and apply Truncate, with
 * 50 for the name and 255 for the value; null passes through unchanged.
 */
using Intel.DSA.CommonCore.Helpers;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class TelemetryProperty
    {
        private string _name;
        [XmlElement(IsNullable = true)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value?.RemoveNewLines().Truncate(50);
            }
        }

        private string _value;
        [XmlElement(IsNullable = true)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value?.RemoveNewLines().Truncate(255);
            }
        }

        public TelemetryProperty()
        {
        }

        /// <summary>
        /// Assigns through the properties, so the same limits apply as for a deserialized pair.
        /// </summary>
        public TelemetryProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
