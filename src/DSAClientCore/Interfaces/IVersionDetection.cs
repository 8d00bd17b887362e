using DSAClientCore.Models;

namespace DSAClientCore.Interfaces
{
    /// <summary>
    /// Callers must handle a null result when nothing is found.
    /// </summary>
    public interface IVersionDetection
    {
        /// <summary>
        /// The installed version found by the detection, or null
        /// </summary>
        string GetVersion(DetectionType detectionType, string query);
    }
}
