/*
 * Describes one device for telemetry XML: its id parts, names, parent and child links, hardware
 * and compatible ids, and its drivers and properties. Every string that passes through a setter or
 * an Add method is run through RemoveNewLines and then Truncate with a per-field limit. Null
 * inputs skip both helpers and are kept as null. The three id lists have private setters and are
 * filled only through the Add methods, so each entry gets the same normalization as the scalar
 * fields.
 */
using Intel.DSA.CommonCore.Helpers;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class TelemetryDeviceDetails
    {
        /// <summary>
        /// Unlike the other string properties, Key is stored exactly as given, with no newline
        /// removal or truncation.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Key { get; set; }

        //********************** Start of Device ID Namespace members

        private string _deviceIdNamespace;

        [XmlElement(IsNullable = true)]
        public string DeviceIdNamespace
        {
            get
            {
                return _deviceIdNamespace;
            }
            set
            {
                // The namespace and all four id parts share the same limit of 20 passed to
                // Truncate.
                _deviceIdNamespace = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _deviceIdPart1;
        [XmlElement(IsNullable = true)]
        public string DeviceIdPart1
        {
            get
            {
                return _deviceIdPart1;
            }
            set
            {
                _deviceIdPart1 = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _deviceIdPart2;
        [XmlElement(IsNullable = true)]
        public string DeviceIdPart2
        {
            get
            {
                return _deviceIdPart2;
            }
            set
            {
                _deviceIdPart2 = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _deviceIdPart3;
        [XmlElement(IsNullable = true)]
        public string DeviceIdPart3
        {
            get
            {
                return _deviceIdPart3;
            }
            set
            {
                _deviceIdPart3 = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _deviceIdPart4;
        [XmlElement(IsNullable = true)]
        public string DeviceIdPart4
        {
            get
            {
                return _deviceIdPart4;
            }
            set
            {
                _deviceIdPart4 = value?.RemoveNewLines().Truncate(20);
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
                // Name and Description both use a limit of 100.
                _name = value?.RemoveNewLines().Truncate(100);
            }
        }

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

        /// <summary>
        /// List of hardware ids. Hardware ID is always unique per device and is required.
        /// </summary>
        public List<string> HardwareIds { get; private set; }

        /// <summary>
        /// List of compatible ids used to match multiple devices to one driver, to simplify server driver pick logic. Compatible ID is optional.
        /// </summary>
        public List<string> CompatibleIds { get; private set; }

        private string _parentDeviceId;
        [XmlElement(IsNullable = true)]
        public string ParentDeviceId
        {
            get
            {
                return _parentDeviceId;
            }
            set
            {
                // The limit of 75 matches the one AddChildDeviceId applies, so parent and child
                // ids are normalized alike.
                _parentDeviceId = value?.RemoveNewLines().Truncate(75);
            }
        }

        /// <summary>
        /// List of device IDs that have the parent/child relationshio with the device
        /// </summary>
        public List<string> ChildrenDeviceIds { get; private set; }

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

        private string _classGuid;
        [XmlElement(IsNullable = true)]
        public string ClassGUID
        {
            get
            {
                return _classGuid;
            }
            set
            {
                // Uses the same limit of 38 as the application GUID.
                _classGuid = value?.RemoveNewLines().Truncate(38);
            }
        }

        public uint DeviceType { get; set; }

        public uint DeviceStatus { get; set; }

        public List<TelemetryProperty> Properties { get; set; }

        public List<TelemetryDriverDetails> Drivers { get; set; }

        /// <summary>
        /// All five lists start empty, so the Add methods and serialization never meet a null list
        /// right after construction.
        /// </summary>
        public TelemetryDeviceDetails()
        {
            // Properties and Drivers keep public setters, so callers may later replace them; the
            // three id lists cannot be replaced from outside.
            Properties = new List<TelemetryProperty>();
            Drivers = new List<TelemetryDriverDetails>();
            HardwareIds = new List<string>();
            CompatibleIds = new List<string>();
            ChildrenDeviceIds = new List<string>();
        }

        public void AddHardwareId(string hardwareId)
        {
            // A null id is still added to the list as a null entry, because only the helpers are
            // skipped; the limit of 80 also applies to compatible ids.
            HardwareIds.Add(hardwareId?.RemoveNewLines().Truncate(80));
        }

        public void AddCompatibleId(string compatibleId)
        {
            CompatibleIds.Add(compatibleId?.RemoveNewLines().Truncate(80));
        }

        public void AddChildDeviceId(string childDeviceId)
        {
            // Child ids use 75 rather than the 80 used for hardware and compatible ids.
            ChildrenDeviceIds.Add(childDeviceId?.RemoveNewLines().Truncate(75));
        }
    }
}
