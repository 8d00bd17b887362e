using System;

namespace DSAClientCore.Computer
{
    /// <summary>
    /// Recorded in telemetry when an installed driver has no version.
    /// </summary>
    public class GetMostRecentDriverNullVersionException : Exception
    {
        /// <summary>
        /// Only a message is kept; there is no inner exception.
        /// </summary>
        public GetMostRecentDriverNullVersionException(string message) : base(message) { }
    }
}
