/*
 * Carries an update's id, name, version and result together with its devices; each string setter
 * runs RemoveNewLines and Truncate and leaves null as null. CopyWithDevices builds a new object
 * with the same four strings and a chosen device list. The download and install events call it
 * with an empty array for their own Update and with a one-element array for each per-device
 * sub-event.
 */
using Intel.DSA.CommonCore.Helpers;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// What a download or an install of an update reports: the update, its result and the devices it applies to
    /// </summary>
    public class TelemetryUpdateDetails
    {
        private string _id;
        [XmlElement(IsNullable = true)]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value?.RemoveNewLines().Truncate(50);
            }
        }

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
                _name = value?.RemoveNewLines().Truncate(100);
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

        private string _result;
        [XmlElement(IsNullable = true)]
        public string Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value?.RemoveNewLines().Truncate(100);
            }
        }

        /// <summary>
        /// The setter accepts null even though the constructor starts with an empty list, which is
        /// why the events check Devices for null before iterating.
        /// </summary>
        public List<TelemetryDeviceDetails> Devices { get; set; }

        public TelemetryUpdateDetails()
        {
            Devices = new List<TelemetryDeviceDetails>();
        }

        /// <summary>
        /// A copy of the update with the given devices instead of its own
        /// </summary>
        internal TelemetryUpdateDetails CopyWithDevices(IEnumerable<TelemetryDeviceDetails> devices)
        {
            var copy = new TelemetryUpdateDetails
            {
                Id = Id,
                Name = Name,
                Version = Version,
                Result = Result,
            };
            // AddRange throws for a null sequence, so the callers pass an array, even an empty
            // one.
            copy.Devices.AddRange(devices);
            return copy;
        }
    }
}
