/*
 * Implements ILogging without writing anything: Initialize, every trace overload, every file save
 * and Dispose do nothing. Only the three event-log methods still write, through EventLogHelper,
 * exactly as LoggingController does.
 */
using Intel.DSA.CommonCore.Helpers;
using System;
using Intel.DSA.CommonCore.Interfaces;
using System.Xml;

namespace Intel.DSA.CommonCore.Controllers
{
    public class NoLogging : ILogging, IDisposable
    {
        public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true)
        {
        }

        /// <summary>
        /// Always true even though nothing is written, so IsActive cannot tell this class apart
        /// from an initialized LoggingController.
        /// </summary>
        public bool IsActive => true;

        /// <summary>
        /// These trace methods take callingMemberName without CallerMemberName, so direct calls on
        /// this class must pass it; calls made through ILogging follow the interface's declaration.
        /// </summary>
        public void TraceInformation(string message, Type type, string callingMemberName)
        {          
        }

        public void TraceInformation(string message, string data, Type type, string callingMemberName)
        {           
        }

        public void TraceWarning(string message, Type type, string callingMemberName)
        {         
        }

        public void TraceWarning(string message, string data, Type type, string callingMemberName)
        {     
        }

        public void TraceWarning(Exception ex, Type type, string callingMemberName)
        {
        }

        public void TraceWarning(string message, Exception ex, Type type, string callingMemberName)
        {
        }

        public void TraceWarning(string message, Exception ex, string data, Type type, string callingMemberName)
        {          
        }

        public void TraceError(string message, Type type, string callingMemberName)
        {            
        }

        public void TraceError(string message, string data, Type type, string callingMemberName)
        {           
        }

        public void TraceError(Exception ex, Type type, string callingMemberName)
        {          
        }

        public void TraceError(Exception ex, string data, Type type, string callingMemberName)
        {     
        }

        public void TraceError(string message, Exception ex, Type type, string callingMemberName)
        {         
        }

        public void TraceError(string message, Exception ex, string data, Type type, string callingMemberName)
        {         
        }

        /// <summary>
        /// Saves are discarded, including the backup step, so no file is created, moved or changed.
        /// </summary>
        public void SaveLogFile(string contents, string fileName)
        {
        }

        public void SaveLogFile(XmlDocument document, string fileName)
        {
        }

        public void SaveLogFileNoBackup(string contents, string fileName)
        {
        }

        /// <summary>
        /// Unlike every other member here, these still write, so event-log reporting is the same
        /// whichever ILogging implementation is in use.
        /// </summary>
        public void WriteErrorToEventLog(string errorMessage, Type type, [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            EventLogHelper.WriteErrorToEventLog(errorMessage, type, callingMemberName);
        }

        public void WriteWarningToEventLog(string warningMessage, Type type, [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            EventLogHelper.WriteWarningToEventLog(warningMessage, type, callingMemberName);
        }

        public void WriteInfoToEventLog(string infoMessage, Type type, [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            EventLogHelper.WriteInfoToEventLog(infoMessage, type, callingMemberName);
        }

        public void Dispose()
        {            
        }
    }
}
