/*
 * Writes the application's trace log through a Serilog file logger that stamps each entry with
 * time, process, thread and level. It also saves standalone log files and writes event-log
 * entries. Initialize must run first: it checks the directory and every existing matching log file
 * through the file-system safety controller, then builds an async logger that rolls by day and by
 * size. Every Trace overload formats its text with LoggingHelper.FormatMessage and hands it to
 * that logger. If the write throws, LogFailedLogMessage puts the text in a separate failure file
 * or the Windows event log. SaveLogFile writes whole files into the log directory chosen from
 * settings, keeping one .bak copy of the previous file.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Models.Exceptions;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Intel.DSA.CommonCore.Controllers
{
    public class LoggingController : LoggingBaseClass, ILogging, IDisposable
    {
        /// <summary>
        /// Each entry is one tab-separated line: timestamp to milliseconds with UTC offset, process
        /// ID right-aligned in six columns, thread ID padded to two digits, level left-aligned in
        /// eleven columns, then the message and any extra properties.
        /// </summary>
        private const string OUTPUT_TEMPLATE =
            "{Timestamp:MM/dd/yyyy HH:mm:ss.fff zzz}\t{ProcessId,6}:{ThreadId:00}\t{Level,-11}\t{Message}\t{Properties}{NewLine}";
        private const string DEFAULT_LOG_FILENAME = "Service.log";
        private const string FAILED_LOG_FILENAME = "LogFailure.log";
        /// <summary>
        /// 10485760 bytes is 10 × 1024 × 1024, i.e. 10 MiB; it caps each rolled file in Initialize
        /// and decides when LogFailedLogMessage starts the failure file over.
        /// </summary>
        private const int MAX_LOG_FILESIZE = 10485760;

        /// <summary>
        /// Null until Initialize succeeds and again after DisposeLogger, so IsActive reports
        /// whether file logging is set up.
        /// </summary>
        private Logger _logger;
        public bool IsActive => _logger != null;

        private readonly IFileSystemSafety _fileSystemSafety;

        private string _logFilename;
        private string _logDirectory;
        /// <summary>
        /// Selects the settings directory that SaveLogFile and LogFailedLogMessage use: the service
        /// log directory when true, the local log directory when false. Initialize ignores it and
        /// uses the directory passed to it.
        /// </summary>
        private bool _isSecure;

        /// <summary>
        /// Only this class reads the settings; callers may replace the instance set by the
        /// constructor, which changes where saved files and failure lines go.
        /// </summary>
        public ISettingsRead ReadOnlySettings { private get; set; }

        // Default constructor is used by the Client
        public LoggingController() : this(false)
        {
        }
        public LoggingController(bool isSecure)
        {
            _isSecure = isSecure;
            // Every path check in this class goes through this one safety controller built here.
            _fileSystemSafety = new Computer.FileSystemSafetyController(new Computer.FileSystemController());
            ReadOnlySettings = new Computer.SettingsReadController();
        }

        //Default value of sharedLog is false
        public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false,
            bool rollingLogs = true)
        {
            try
            {
                // Closing any earlier logger first lets Initialize be called again to switch
                // files; if a later step fails, _logger stays null instead of still pointing at
                // the old file.
                DisposeLogger();
                _logDirectory = logDirectory;
                
                // The directory is checked before any file inside it; an unsafe result aborts
                // through the exception below, which the catch turns into an event-log entry.
                var result = _fileSystemSafety.IsDirectorySafe(_logDirectory, false);
                if (result != PathSafetyEnum.SafeDirectory)
                {
                    throw new DirectoryNotSafeException(string.Format("{0} is not safe: {1}", _logDirectory, result));
                }

                // Only a null fileName falls back to Service.log; an empty string is passed on
                // unchanged.
                _logFilename = fileName == null ? DEFAULT_LOG_FILENAME : fileName;
                var logFilePath = Path.Combine(_logDirectory, _logFilename);
                // Checks every existing file that matches the base name, including rolled ones,
                // not just the file about to be opened.
                result = CheckLogFilesSafety(logFilePath);
                if (result != PathSafetyEnum.SafeFile)
                {
                    throw new FileNotSafeException(string.Format("{0} is not a safe log file: {1}", logFilePath, result));
                }

                // Writes go through an async wrapper with a 10000-event buffer, and with
                // blockWhenFull false, events are dropped when the buffer is full rather than
                // blocking the caller. Verbose lets every level through. With rollingLogs a new
                // file starts each day and whenever a file reaches MAX_LOG_FILESIZE, keeping 7
                // files; without it, the file is never rolled by time.
                _logger = new LoggerConfiguration()
                   .Enrich.WithThreadId()
                   .Enrich.WithProcessId()
                   .WriteTo.Async(sink => sink.File(
                       logFilePath, LogEventLevel.Verbose,
                       OUTPUT_TEMPLATE,
                        fileSizeLimitBytes: MAX_LOG_FILESIZE,
                        shared: sharedLog,
                        retainedFileCountLimit: 7,
                        rollingInterval: rollingLogs? RollingInterval.Day : RollingInterval.Infinite,
                        rollOnFileSizeLimit: rollingLogs), 10000, false)
                   .CreateLogger();
                
            }
            catch (Exception ex)
            {
                // Any failure is reported only to the event log; Initialize does not throw, and
                // IsActive stays false.
                WriteErrorToEventLog(string.Format("Initialize logging failed: {0}", ex), this.GetType());
            }
        }

        /// <summary>
        /// The overloads without data pass an empty string, and CallerMemberName fills in the
        /// caller's name when the argument is omitted.
        /// </summary>
        public void TraceInformation(string message, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceInformationInternal(message, type, "", callingMemberName);
        }

        public void TraceInformation(string message, string data, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceInformationInternal(message, type, data, callingMemberName);
        }

        private void TraceInformationInternal(string message, Type type,
            string data, string callingMemberName)
        {
            // Formatting happens before the try, so an exception from FormatMessage reaches the
            // caller instead of the failure path.
            var formattedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
            try
            {
                // If Initialize never succeeded, _logger is null and this throws
                // NullReferenceException, which sends the message to LogFailedLogMessage instead.
                _logger.Information(formattedMessage);
            }
            catch (Exception ex)
            {
                LogFailedLogMessage(formattedMessage, "Information", ex, this.GetType());
            }
        }

        public void TraceWarning(string message, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, type, "", callingMemberName);
        }

        public void TraceWarning(string message, string data, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, type, data, callingMemberName);
        }

        private void TraceWarningInternal(string message, Type type,
            string data, string callingMemberName)
        {
            var formattedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
            try
            {
                _logger.Warning(formattedMessage);
            }
            catch (Exception ex)
            {
                LogFailedLogMessage(formattedMessage, "Warning", ex, this.GetType());
            }
        }

        public void TraceWarning(Exception ex, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(ex, type, "", callingMemberName);
        }

        private void TraceWarningInternal(Exception ex, Type type,
            string data, string callingMemberName)
        {
            // A null exception is logged as the literal text "null ex" rather than as an empty
            // message.
            var message = ex == null ? "null ex" : ex.ToString();
            var formattedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
            try
            {
                _logger.Warning(formattedMessage);
            }
            catch (Exception mex)
            {
                LogFailedLogMessage(formattedMessage, "Warning", mex, this.GetType());
            }
        }

        public void TraceWarning(string message, Exception ex, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, ex, type, "", callingMemberName);
        }

        public void TraceWarning(string message, Exception ex, string data, Type type,
             [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, ex, type, data, callingMemberName);
        }

        public void TraceWarningInternal(string message, Exception ex, Type type,
            string data, string callingMemberName)
        {
            // Message and exception are joined as message, colon, space, ex.ToString(); for "Save
            // failed" with a null ex the logged text is "Save failed: ".
            var formattedMessage =
                LoggingHelper.FormatMessage(string.Format("{0}: {1}", message, ex), type, data, callingMemberName);
            try
            {
                _logger.Warning(formattedMessage);
            }
            catch (Exception mex)
            {
                LogFailedLogMessage(formattedMessage, "Warning", mex, this.GetType());
            }
        }

        public void TraceError(string message, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, type, "", callingMemberName);
        }

        public void TraceError(string message, string data, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, type, data, callingMemberName);
        }

        private void TraceErrorInternal(string message, Type type,
            string data, string callingMemberName)
        {
            var formattedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
            try
            {
                _logger.Error(formattedMessage);
            }
            catch (Exception ex)
            {
                LogFailedLogMessage(formattedMessage, "Error", ex, this.GetType());
            }
        }

        public void TraceError(Exception ex, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(ex, type, "", callingMemberName);
        }

        public void TraceError(Exception ex, string data, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(ex, type, data, callingMemberName);
        }

        private void TraceErrorInternal(Exception ex, Type type,
            string data, string callingMemberName)
        {
            var message = ex == null ? "null ex" : ex.ToString();
            var formattedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
            try
            {
                _logger.Error(formattedMessage);
            }
            catch (Exception mex)
            {
                LogFailedLogMessage(formattedMessage, "Error", mex, this.GetType());
            }
        }

        public void TraceError(string message, Exception ex, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, ex, type, "", callingMemberName);
        }

        public void TraceError(string message, Exception ex, string data, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, ex, type, data, callingMemberName);
        }

        private void TraceErrorInternal(string message, Exception ex, Type type,
            string data, string callingMemberName)
        {
            var formattedMessage =
                LoggingHelper.FormatMessage(string.Format("{0}: {1}", message, ex), type, data, callingMemberName);
            try
            {
                _logger.Error(formattedMessage);
            }
            catch (Exception mex)
            {
                LogFailedLogMessage(formattedMessage, "Error", mex, this.GetType());
            }
        }

        /// <summary>
        /// Same as SaveLogFile, except the existing file is overwritten in place without first
        /// being moved to a .bak copy.
        /// </summary>
        public void SaveLogFileNoBackup(string contents, string fileName)
        {
            SaveLogFile(contents, fileName, true);
        }

        public void SaveLogFile(string contents, string fileName)
        {
            SaveLogFile(contents, fileName, false);
        }

        /// <summary>
        /// Writes contents to fileName in the directory chosen by _isSecure, replacing any existing
        /// file. Every unsafe or missing-path case ends quietly with a trace message, and IO
        /// failures are logged through this class's own Trace methods rather than thrown, so
        /// callers receive no indication of failure.
        /// </summary>
        private void SaveLogFile(string contents, string fileName, bool noBackup = false)
        {
            this.TraceMethodStart("contents: <contents>, fileName: " + fileName);

            string logDirectory = _isSecure
               ? ReadOnlySettings.GetDsaServiceLogDirectory()
               : ReadOnlySettings.GetDsaLocalLogDirectory();

            // Safety is checked before existence, so a directory is only created after it has
            // passed the check.
            var result = _fileSystemSafety.IsDirectorySafe(logDirectory, false);
            if (result != PathSafetyEnum.SafeDirectory)
            {
                this.TraceMethodEnd("Log directory is not a safe directory");
                return;
            }

            // When the directory is missing, the settings-based directory and file set is created
            // or verified; if that fails, nothing is written.
            if (!Directory.Exists(logDirectory) && !_fileSystemSafety.CreateOrVerifyDsaDirectoriesAndFiles(ReadOnlySettings, false))
            {
                this.TraceMethodEnd("Failed to save " + fileName + " because log directory does not exist and cannot be created");
                return;
            }

            string path = Path.Combine(logDirectory, fileName);

            // The target file must be safe before anything is moved or overwritten.
            result = _fileSystemSafety.IsFileSafe(path, false);
            if (result != PathSafetyEnum.SafeFile)
            {
                this.TraceMethodEnd(path + " is not a safe file");
                return;
            }

            if (!noBackup)
            {
                // For fileName "scan.xml" the backup is "scan.xml.bak"; only one backup generation
                // is kept, because the old .bak is deleted first.
                string backupFile = Path.Combine(logDirectory, fileName + ".bak");
                try
                {
                    // Deleting first clears the destination for File.Move, which fails if it
                    // already exists; a failed delete is logged and the move is still tried.
                    if (_fileSystemSafety.SafeFileDelete(backupFile))
                    {
                        TraceInformation("Deleted " + backupFile, this.GetType());
                    }
                }
                catch (Exception ex)
                {
                    TraceError("Failed to delete " + backupFile, ex, GetType());
                }

                try
                {
                    // The move only happens when the backup name is itself safe; otherwise the
                    // current file is overwritten in place with no backup.
                    if (File.Exists(path) && _fileSystemSafety.IsFileSafe(backupFile, false) == PathSafetyEnum.SafeFile)
                    {
                        File.Move(path, backupFile);
                        TraceInformation("Moved " + path + " to " + backupFile, this.GetType());

                        // The freed name is checked again before writing; if it is no longer safe,
                        // nothing is written.
                        result = _fileSystemSafety.IsFileSafe(path, false);
                        if (result != PathSafetyEnum.SafeFile)
                        {
                            this.TraceMethodEnd(path + " is not a safe file");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceError("Failed to backup " + path, ex, GetType());
                }
            }

            try
            {
                // Creates the file or replaces its whole contents.
                File.WriteAllText(path, contents);
            }
            catch (Exception ex)
            {
                TraceError("Failed to write contents to file", ex, GetType());
            }

            this.TraceMethodEnd("");
        }

        /// <summary>
        /// Serializes the document to a string and saves it with the backup step; a null document
        /// or a serialization error is logged instead of thrown.
        /// </summary>
        public void SaveLogFile(XmlDocument document, string fileName)
        {
            try
            {
                using (var stringWriter = new StringWriter())
                {
                    using (var xmlTextWriter = new XmlTextWriter(stringWriter))
                    {
                        document.WriteTo(xmlTextWriter);
                        SaveLogFile(stringWriter.ToString(), fileName);
                    }
                }
            }
            catch (Exception e)
            {
                TraceError("Failed to write xml to " + fileName, e, GetType());
            }
        }

        /// <summary>
        /// The event-log methods pass straight to EventLogHelper and depend on neither Initialize
        /// nor _logger.
        /// </summary>
        public void WriteErrorToEventLog(string errorMessage, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            EventLogHelper.WriteErrorToEventLog(errorMessage, type, callingMemberName);
        }

        public void WriteWarningToEventLog(string warningMessage, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            EventLogHelper.WriteWarningToEventLog(warningMessage, type, callingMemberName);
        }

        public void WriteInfoToEventLog(string infoMessage, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            EventLogHelper.WriteInfoToEventLog(infoMessage, type, callingMemberName);
        }

        public void Dispose()
        {
            DisposeLogger();
        }

        /// <summary>
        /// Exceptions from disposing are swallowed and the field is cleared in every case, so
        /// repeated Dispose or Initialize calls find null and skip the dispose.
        /// </summary>
        private void DisposeLogger()
        {
            if (_logger != null)
            {
                try
                {
                    _logger.Dispose();
                }
                catch { }
                _logger = null;
            }
        }

        /// <summary>
        /// Builds a wildcard from the file name: "Service.log" gives "Service*.log", matching the
        /// file itself and names with text inserted before the extension. Returns the first
        /// non-safe result found, or SafeFile when every match passes or there are none.
        /// </summary>
        private PathSafetyEnum CheckLogFilesSafety(string logFilePath)
        {
            var directory = Path.GetDirectoryName(logFilePath);
            var file = Path.GetFileName(logFilePath);
            var fileSearch = Path.GetFileNameWithoutExtension(file) + "*" + Path.GetExtension(file);
            var files = Directory.GetFiles(directory, fileSearch);

            foreach (var logfile in files)
            {
                var result = _fileSystemSafety.IsFileSafe(logfile, false);
                if (result != PathSafetyEnum.SafeFile)
                {
                    return result;
                }
            }
            return PathSafetyEnum.SafeFile;
        }

        /// <summary>
        /// Fallback used when the logger throws. Builds three lines: a header explaining the
        /// layout, the exception from the failed write formatted against the caller's type, and the
        /// original message with its severity.
        /// </summary>
        private void LogFailedLogMessage(string message, string severity, Exception logFailureException, Type type,
            [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
        {
            var failedMessage = new StringBuilder();
            failedMessage.AppendLine(string.Format("{0}\tError\t{1}",
                DateTime.Now,
                LoggingHelper.FormatMessage(
                    "Failed logging (next line: log failure reason, 2nd line: message that failed to get written)",
                    this.GetType(), null, "LogFailedLogMessage")));
            failedMessage.AppendLine(string.Format("{0}\tError\t{1}",
                DateTime.Now,
                LoggingHelper.FormatMessage(logFailureException.ToString(), type, null, callerMemberName)));
            failedMessage.AppendLine(string.Format("{0}\t{1}\t{2}", DateTime.Now, severity, message));
            try
            {
                string logDirectory = _isSecure
                    ? ReadOnlySettings.GetDsaServiceLogDirectory()
                    : ReadOnlySettings.GetDsaLocalLogDirectory();
                var path = Path.Combine(logDirectory, FAILED_LOG_FILENAME);

                // Only a safe failure file is written; an unsafe path, or any exception from
                // reading settings or writing, falls through to the event log below.
                if (_fileSystemSafety.IsFileSafe(path, false) == PathSafetyEnum.SafeFile)
                {
                    // Once the file reaches 10 MiB it is overwritten with just these lines, so it
                    // restarts instead of growing without limit.
                    if (File.Exists(path) && new FileInfo(path).Length >= MAX_LOG_FILESIZE)
                    {
                        File.WriteAllText(path, failedMessage.ToString());
                    }
                    else
                    {
                        File.AppendAllText(path, failedMessage.ToString());
                    }
                    return;
                }
            }
            catch { }

            // Information-level failures are dropped when the file could not be written; "Error"
            // maps to an error entry and the remaining severity passed here, "Warning", to a
            // warning entry.
            if (severity != "Information")
            {
                var eventLogSeverity = severity == "Error" ? EventLogEntryType.Error : EventLogEntryType.Warning;
                EventLogHelper.WriteToEventLog(failedMessage.ToString(), eventLogSeverity);
            }
        }
    }
}
