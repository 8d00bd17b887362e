using System;
using System.Text.RegularExpressions;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Formats the entries written by the logging controllers and the event log helper.
    /// </summary>
    public static class LoggingHelper
    {
        /// <summary>
        /// The size limit of an event log entry.
        /// </summary>
        public const int MAX_EVENT_LOG_ENTRY_LENGTH = 31839;

        private static readonly Regex _insertionStringPattern = new Regex(@"%(?<num>\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Formats a log line naming the type and member, the message and the data, if any.
        /// </summary>
        public static string FormatMessage(string message, Type type, string data, string callingMemberName)
        {
            string location = string.Format("{0}.{1}", type == null ? "<unknown>" : type.FullName, callingMemberName);
            if (string.IsNullOrEmpty(data))
            {
                return string.Format("{0}: {1}", location, message);
            }

            return string.Format("{0}: {1} ({2})", location, message, data);
        }

        /// <summary>
        /// Makes a text safe for an event log entry: %N insertion strings are written as $N
        /// and the text is cut to the size limit of an entry.
        /// </summary>
        public static string SanitizeValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            return _insertionStringPattern.Replace(value, "$$${num}").Truncate(MAX_EVENT_LOG_ENTRY_LENGTH);
        }
    }
}
