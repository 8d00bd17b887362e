using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Provides operation for adding messages to the Windows Event Log.
    /// </summary>
    /// <remarks>Methods in this class are used as a secondary error logging mechanism.
    /// Used when normal error handling using LogHelper fails for some reason.
    /// NOTE: This class is NOT dependent on Global.Logging, so it can be used when main app logging is down.</remarks>
    internal class EventLogHelper
    {
        /// <summary>
        /// Writes an error message the Windows Event Log.
        /// </summary>
        /// <param name="errorMessage">The error message to log.</param>
        /// <param name="type">The Type calling the method.</param>
        /// <param name="callingMemberName">The class member (method, property, etc.) calling the method.</param>
        internal static void WriteErrorToEventLog(string errorMessage, Type type, string callingMemberName)
        {
            // Formatting sits inside the try as well, so a failure in LoggingHelper.FormatMessage
            // never reaches the caller that is already handling an error.
            try
            {
                // Format the message
                string formattedMessage = LoggingHelper.FormatMessage(errorMessage, type, null, callingMemberName);

                // Add to Event Log with Event Viewer type of Error
                WriteToEventLog(formattedMessage, EventLogEntryType.Error);
             }
            catch { }
        }

        /// <summary>
        /// Writes a warning message to the Windows Event Log.
        /// </summary>
        /// <param name="warningMessage">The warning message to log.</param>
        /// <param name="type">The Type calling the method.</param>
        /// <param name="callingMemberName">The class member (method, property, etc.) calling the method.</param>
        internal static void WriteWarningToEventLog(string warningMessage, Type type, string callingMemberName)
        {
            // Same rule as the error path: nothing thrown here escapes.
            try
            {
                // Format the message
                string formattedMessage = LoggingHelper.FormatMessage(warningMessage, type, null, callingMemberName);

                // Add to Event Log with Event Viewer type of Warning
                WriteToEventLog(formattedMessage, EventLogEntryType.Warning);
            }
            catch { }
        }

        /// <summary>
        /// Writes an info message to the Windows Event Log.
        /// </summary>
        /// <param name="infoMessage">The info message to log.</param>
        /// <param name="type">The Type calling the method.</param>
        /// <param name="callingMemberName">The class member (method, property, etc.) calling the method.</param>
        internal static void WriteInfoToEventLog(string infoMessage, Type type, string callingMemberName)
        {
            // Same rule as the error path: nothing thrown here escapes.
            try
            {
                // Format the message
                string formattedMessage = LoggingHelper.FormatMessage(infoMessage, type, null, callingMemberName);

                // Add to Event Log with Event Viewer type of Information
                WriteToEventLog(formattedMessage, EventLogEntryType.Information);
            }
            catch { }
        }

        /// <summary>
        /// Writes a message the Windows Event Log.
        /// </summary>
        /// <param name="formattedMessage">The already formatted message to log.</param>
        /// <param name="logEntryType">The Event Viewer log entry type; e.g., Error, Warning, Information.</param>
        internal static void WriteToEventLog(string formattedMessage, EventLogEntryType logEntryType)
        {
            // This is the fallback path when normal logging fails, so every exception, including
            // one from a missing entry assembly, is swallowed and simply no entry is written. The
            // source falls back to "DSAService" only when Global.EventLogSource is null.
            try
            {
                // Get the Event Log source
                string source = Global.EventLogSource ?? "DSAService";

                // Add to Event Log with the supplied Event Viewer type
                using (EventLog eventLog = new EventLog { Source = source })
                {
                    // The entry is prefixed with the entry assembly's file name and the managed
                    // thread id, then sanitized as a whole; e.g. "App.exe:7:" followed by the
                    // formatted message. Every entry uses the same event id, 1003, whatever its
                    // type.
                    eventLog.WriteEntry(LoggingHelper.SanitizeValue(string.Format("{0}:{1}:{2}", Path.GetFileName(Assembly.GetEntryAssembly().Location), System.Environment.CurrentManagedThreadId, formattedMessage)), logEntryType, 1003);
                }
            }
            catch { }
        }
    }
}
