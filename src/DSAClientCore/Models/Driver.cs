using System;

namespace DSAClientCore.Models
{
    public class Driver
    {
        public string Description { get; set; }

        public string Manufacturer { get; set; }

        /// <summary>
        /// The driver version; null when the driver has none
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Not nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime ReleaseDate { get; set; }

        public string InfFile { get; set; }

        /// <summary>
        /// Nullable, so unlike ReleaseDate it can stay unset.
        /// </summary>
        public bool? IsInstalled { get; set; }

        /// <summary>
        /// Whether the INF is customised by the OEM (holds &amp;SUBSYS hardware ids); null until checked
        /// </summary>
        public bool? IsOemCustomizedNoDetect { get; set; }
    }
}
