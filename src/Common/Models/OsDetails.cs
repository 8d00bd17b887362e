namespace Intel.DSA.Common.Models
{
    public class OsDetails
    {
        /// <summary>
        /// The DSA id of the operating system
        /// </summary>
        public string DsaId { get; set; }
    }
}
