using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ILogging
    {
        void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true);

        bool IsActive { get; }

        void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void SaveLogFile(string contents, string fileName);

        void SaveLogFile(XmlDocument document, string fileName);

        void SaveLogFileNoBackup(string contents, string fileName);

        void WriteErrorToEventLog(string errorMessage, Type type, [CallerMemberName] string callingMemberName = "");

        void WriteWarningToEventLog(string warningMessage, Type type, [CallerMemberName] string callingMemberName = "");

        void WriteInfoToEventLog(string infoMessage, Type type, [CallerMemberName] string callingMemberName = "");
    }
}
