/*
 * Holds one application's details for telemetry XML. Each string setter passes a non-null value
 * through RemoveNewLines and then Truncate before storing it. The install date is kept as a
 * DateTime? but read and written as a string through the Common invariant-date helpers. Null
 * values stay null, and IsNullable makes the serializer write them as nil elements rather than
 * leaving them out.
 */
using Intel.DSA.CommonCore.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class TelemetryApplicationDetails
    {
        private string _description;

        [XmlElement(IsNullable = true)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // The null-conditional keeps null as null without calling either helper; 100 is
                // the limit given to Truncate here, while GUID uses 38 and Version uses 20.
                _description = value?.RemoveNewLines().Truncate(100);
            }
        }

        private string _guid;

        [XmlElement(IsNullable = true)]
        public string GUID
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value?.RemoveNewLines().Truncate(38);
            }
        }

        private string _version;
        [XmlElement(IsNullable = true)]
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value?.RemoveNewLines().Truncate(20);
            }
        }

        private DateTime? _installDate;

        [XmlElement(IsNullable = true)]
        public string InstallDate
        {
            get
            {
                return _installDate.HasValue ? Intel.DSA.CommonCore.Helpers.Common.GetInvariantDateString(_installDate.Value) : null;
            }
            set
            {
                // The text is parsed by GetInvariantDate, so the getter returns
                // GetInvariantDateString of the stored value, not the original text that was set.
                _installDate = value == null ? (DateTime?)null : Intel.DSA.CommonCore.Helpers.Common.GetInvariantDate(value);
            }
        }

        public List<TelemetryProperty> Properties { get; set; }

        public TelemetryApplicationDetails()
        {
            // Properties starts empty, but its public setter lets callers replace the list.
            Properties = new List<TelemetryProperty>();
        }


    }
}
