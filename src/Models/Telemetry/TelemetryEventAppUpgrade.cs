using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    [XmlRoot("DSAEvent", Namespace = "https://www.intel.com")]
    public class TelemetryEventAppUpgrade : TelemetryEventBase
    {
        private string _previousVersion;
        [XmlElement(IsNullable = true)]
        public string PreviousVersion
        {
            get
            {
                return _previousVersion;
            }
            set
            {
                _previousVersion = value?.RemoveNewLines().Truncate(20);
            }
        }

        private string _upgradeResult;
        [XmlElement(IsNullable = true)]
        public string UpgradeResult
        {
            get
            {
                return _upgradeResult;
            }
            set
            {
                _upgradeResult = value?.RemoveNewLines().Truncate(100);
            }
        }

        public TelemetryInstallerType Source { get; set; }

        /// <summary>
        /// XmlSerializer needs this constructor. It sets only EventId, and the remaining fields are
        /// filled from the XML.
        /// </summary>
        public TelemetryEventAppUpgrade()
        {
            EventId = TelemetryEventIds.AppUpgrade;
        }

        /// <summary>
        /// Both strings pass through their setters. PreviousVersion is capped at 20 characters and
        /// UpgradeResult at 100, so a long previous version string is cut, not rejected.
        /// </summary>
        public TelemetryEventAppUpgrade(string previousVersion, string upgradeResult, TelemetryInstallerType source, string dsaVersion) : base(TelemetryEventIds.AppUpgrade, dsaVersion)
        {
            PreviousVersion = previousVersion;
            UpgradeResult = upgradeResult;
            Source = source;
        }
    }
}
