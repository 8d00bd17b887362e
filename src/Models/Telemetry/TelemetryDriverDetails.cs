using Intel.DSA.CommonCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// One driver of a device. String setters remove new lines and cap the length, and a null value
    /// is kept as null.
    /// </summary>
    public class TelemetryDriverDetails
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
                _description = value?.RemoveNewLines().Truncate(100);
            }
        }

        private string _manufacturer;
        [XmlElement(IsNullable = true)]
        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                _manufacturer = value?.RemoveNewLines().Truncate(40);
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

        /// <summary>
        /// The date is held as a DateTime and turned to and from text only through the Common
        /// invariant-date helpers. Null means no date both ways, so the property reads back as null
        /// when no date was set.
        /// </summary>
        private DateTime? _releaseDate;
        [XmlElement(IsNullable = true)]
        public string ReleaseDate
        {
            get
            {
                return _releaseDate.HasValue ? Intel.DSA.CommonCore.Helpers.Common.GetInvariantDateString(_releaseDate.Value) : null;
            }
            set
            {
                // Any non-null string goes through GetInvariantDate, so how malformed text is
                // handled is decided there.
                _releaseDate = value == null ? (DateTime?)null : Intel.DSA.CommonCore.Helpers.Common.GetInvariantDate(value);
            }
        }

        private string _infFile;
        [XmlElement(IsNullable = true)]
        public string InfFile
        {
            get
            {
                return _infFile;
            }
            set
            {
                _infFile = value?.RemoveNewLines().Truncate(100);
            }
        }
    }
}
