using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    [XmlRoot("DSAEvent", Namespace = "https://www.intel.com")]
    public class TelemetryEventAppInstall : TelemetryEventBase
    {
        private string _installResult;
        [XmlElement(IsNullable = true)]
        public string InstallResult
        {
            get
            {
                return _installResult;
            }
            set
            {
                _installResult = value?.RemoveNewLines().Truncate(100);
            }
        }

        public TelemetryInstallerType Source { get; set; }

        /// <summary>
        /// XmlSerializer needs this constructor. It sets only EventId, and the remaining fields are
        /// filled from the XML.
        /// </summary>
        public TelemetryEventAppInstall()
        {
            EventId = TelemetryEventIds.AppInstall;
        }

        /// <summary>
        /// The result goes through the property setter, so new lines are removed and it is capped
        /// at 100 characters.
        /// </summary>
        public TelemetryEventAppInstall(string installResult, TelemetryInstallerType source, string dsaVersion) : base(TelemetryEventIds.AppInstall, dsaVersion)
        {
            InstallResult = installResult;
            Source = source;
        }
    }
}
