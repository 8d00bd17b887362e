using Intel.DSA.Common.Enums;
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Models
{
    public class SoftwareConfigurationFile
    {
        public string Name { get; set; }

        /// <summary>
        /// A file whose URL fails VerifyDownloadUrl is left out of PickFilesByOs.
        /// </summary>
        public string Url { get; set; }

        public FileExtensionType FileExtension { get; set; }

        /// <summary>
        /// The DSA ids of the operating systems the file is for
        /// </summary>
        public List<string> OperatingSystems { get; set; } = new List<string>();
    }
}
