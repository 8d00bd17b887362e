using System;
using System.ComponentModel;
using System.Reflection;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] text of the value, else its name
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var attribute = GetAttribute<DescriptionAttribute>(value);
            return attribute != null ? attribute.Description : value.ToString();
        }

        /// <summary>
        /// The [InstallationTelemetryDescription] text of the value, else its name
        /// </summary>
        public static string GetInstallationTelemetryDescription(this Enum value)
        {
            var attribute = GetAttribute<InstallationTelemetryDescriptionAttribute>(value);
            return attribute != null ? attribute.Description : value.ToString();
        }

        private static T GetAttribute<T>(Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<T>(false);
        }
    }
}
