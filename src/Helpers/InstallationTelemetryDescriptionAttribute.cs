using System;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Text of an enum value in installation telemetry (request path and user agent)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class InstallationTelemetryDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public InstallationTelemetryDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
