using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// A software package: its components and the files it is shipped in
    /// </summary>
    public class SoftwareConfiguration
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Skipped unless a board number is given.
        /// </summary>
        public bool IntelSystemOnly { get; set; }

        /// <summary>
        /// Compared ignoring case; given a board number, an empty list means skipped.
        /// </summary>
        public List<string> BoardNumbers { get; set; } = new List<string>();

        public List<SoftwareConfigurationComponent> Components { get; set; } = new List<SoftwareConfigurationComponent>();

        public List<SoftwareConfigurationFile> Files { get; set; } = new List<SoftwareConfigurationFile>();

        /// <summary>
        /// The file picked for this system
        /// </summary>
        public SoftwareConfigurationFile PickedFile { get; set; }
    }
}
