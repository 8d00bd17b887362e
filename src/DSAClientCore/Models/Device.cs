using System.Collections.Generic;

namespace DSAClientCore.Models
{
    /// <summary>
    /// Drivers starts as an empty list, never null unless reassigned.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// The drivers known for the device
        /// </summary>
        public List<Driver> Drivers { get; set; } = new List<Driver>();
    }
}
