using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    [XmlRoot("DSAEvent", Namespace = "https://www.intel.com")]
    public class TelemetryEventAppUninstall : TelemetryEventBase
    {
        private string _uninstallResult;
        [XmlElement(IsNullable = true)]
        public string UninstallResult
        {
            get
            {
                return _uninstallResult;
            }
            set
            {
                _uninstallResult = value?.RemoveNewLines().Truncate(100);
            }
        }

        public TelemetryInstallerType Source { get; set; }

        /// <summary>
        /// XmlSerializer needs this constructor. It sets only EventId, and the remaining fields are
        /// filled from the XML.
        /// </summary>
        public TelemetryEventAppUninstall()
        {
            EventId = TelemetryEventIds.AppUninstall;
        }

        /// <summary>
        /// The result goes through the property setter, so new lines are removed and it is capped
        /// at 100 characters.
        /// </summary>
        public TelemetryEventAppUninstall(string uninstallResult, TelemetryInstallerType source, string dsaVersion) : base(TelemetryEventIds.AppUninstall, dsaVersion)
        {
            UninstallResult = uninstallResult;
            Source = source;
        }
    }
}
