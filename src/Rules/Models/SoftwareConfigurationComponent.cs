using DSAClientCore.Models;
using Intel.DSA.CommonCore.Rules.Enums;
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Models
{
    public class SoftwareConfigurationComponent
    {
        public ComponentCategory Category { get; set; }

        public DetectionType DetectionType { get; set; }

        /// <summary>
        /// For File detection, a first value of REG in any case makes the package registry, else
        /// custom.
        /// </summary>
        public List<string> DetectionValues { get; set; } = new List<string>();

        /// <summary>
        /// The DSA ids of the operating systems the component is limited to; empty for all
        /// </summary>
        public List<string> OperatingSystemOverrides { get; set; } = new List<string>();

        /// <summary>
        /// The component's own version; null when it has the package's version
        /// </summary>
        public string Version { get; set; }
    }
}
