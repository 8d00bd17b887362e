using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace CommonCoreTests
{
    public class LoggingTests : TestEnvironment
    {
        /// <summary>
        /// A line starts with date, time to milliseconds, UTC offset, tab, two colon-separated
        /// space-padded numbers, tab; the padded level follows.
        /// </summary>
        private const string LINE_START = @"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} [+-]\d\d:\d\d\t *\d+:\d+\t";

        private static string InitializedLog(out LoggingController logging)
        {
            string folder = NewFolder();
            logging = new LoggingController(false);
            logging.Initialize(folder, "Test.log", false, false);
            return Path.Combine(folder, "Test.log");
        }

        [Fact]
        public void Logging_TraceLinesInTheLogFile()
        {
            string logFile = InitializedLog(out LoggingController logging);
            Global.Logging = logging;

            Assert.True(logging.IsActive);
            // No member name is passed; the lines below expect this test method's full name, so
            // the logger finds its caller itself.
            logging.TraceInformation("hello", "some data", GetType());
            logging.TraceWarning("careful", GetType());
            logging.TraceError("failed", new InvalidOperationException("bad state"), GetType());
            LoggingBaseClass.TraceMethodStart(GetType(), "begin");
            LoggingBaseClass.TraceMethodEnd(GetType(), 42);
            logging.Dispose();

            string[] lines = File.ReadAllLines(logFile);
            string member = typeof(LoggingTests).FullName + "." + nameof(Logging_TraceLinesInTheLogFile);
            // Text is "member: message", with data in parentheses and an error's exception
            // appended after ": ".
            Assert.Contains(lines, l => Regex.IsMatch(l, LINE_START + @"Information\s*\t" + Regex.Escape(member + ": hello (some data)")));
            Assert.Contains(lines, l => Regex.IsMatch(l, LINE_START + @"Warning\s*\t" + Regex.Escape(member + ": careful")));
            Assert.Contains(lines, l => Regex.IsMatch(l, LINE_START + @"Error\s*\t" + Regex.Escape(member + ": failed: System.InvalidOperationException: bad state")));
            Assert.Contains(lines, l => l.Contains(member + ": Start (begin)"));
            Assert.Contains(lines, l => l.Contains(member + ": End (42)"));

            // The parameterless constructor with a folder-only Initialize must also end up active.
            var clientLogging = new LoggingController();
            clientLogging.Initialize(NewFolder());
            Assert.True(clientLogging.IsActive);
            clientLogging.Dispose();
        }

        [Fact]
        public void Logging_UnsafeFolderIsRefused()
        {
            string file = Path.Combine(NewFolder(), "not-a-folder");
            File.WriteAllText(file, "");
            string link = Path.Combine(NewFolder(), "link");
            Process.Start("ln", $"-s \"{NewFolder()}\" \"{link}\"").WaitForExit();

            // Both a file and a symbolic link to a folder are refused as log folders, and the
            // refusal goes to the event log.
            foreach (string folder in new[] { file, link })
            {
                var logging = new LoggingController(false);
                logging.Initialize(folder);
                Assert.False(logging.IsActive);
            }

            Assert.Contains(EventLogEntries(), e => e.EntryType == EventLogEntryType.Error && e.Message.Contains("Initialize logging failed"));
        }

        [Fact]
        public void Logging_SaveLogFileKeepsABackup()
        {
            string localLogs = Path.Combine(UseFallbackDsaDirectory(), "Logs", "Local");
            Directory.CreateDirectory(localLogs);
            var logging = new LoggingController(false);
            string saved = Path.Combine(localLogs, "saved.log");

            // A second save moves the old content to .bak; the no-backup save overwrites and
            // leaves .bak as it was.
            logging.SaveLogFile("first", "saved.log");
            logging.SaveLogFile("second", "saved.log");
            Assert.Equal("second", File.ReadAllText(saved));
            Assert.Equal("first", File.ReadAllText(saved + ".bak"));

            logging.SaveLogFileNoBackup("third", "saved.log");
            Assert.Equal("third", File.ReadAllText(saved));
            Assert.Equal("first", File.ReadAllText(saved + ".bak"));

            var document = new XmlDocument();
            document.LoadXml("<root><item>1</item></root>");
            logging.SaveLogFile(document, "document.xml");
            Assert.Equal("<root><item>1</item></root>", File.ReadAllText(Path.Combine(localLogs, "document.xml")));

            File.Delete(saved + ".bak");
            // With .bak as a hard link to the log, the save is refused and the log keeps "third".
            Process.Start("ln", $"\"{saved}\" \"{saved}.bak\"").WaitForExit();
            logging.SaveLogFile("fourth", "saved.log");
            Assert.Equal("third", File.ReadAllText(saved));
        }

        [Fact]
        public void SafeLog_UsesTheEventLogUnlessTheLoggerIsAnActiveLoggingController()
        {
            Global.EventLogSource = "DsaTestSource";
            // A percent sign in the text is expected to arrive as a dollar sign in the event log.
            CrossSolutionCommon.SafeLogError("first fallback %1", GetType());
            CrossSolutionCommon.SafeLogWarning("second fallback", new IOException("disk"), GetType());

            var entries = EventLogEntries("DsaTestSource");
            Assert.Contains(entries, e => e.EntryType == EventLogEntryType.Error && e.InstanceId == 1003 && e.Message.Contains("first fallback $1"));
            Assert.Contains(entries, e => e.EntryType == EventLogEntryType.Warning && e.Message.Contains("second fallback: System.IO.IOException: disk"));

            // Once an active LoggingController is the global logger, SafeLog writes to its file
            // and not to the event log.
            string logFile = InitializedLog(out LoggingController logging);
            Global.Logging = logging;
            CrossSolutionCommon.SafeLogInfo("to the log file", GetType());
            logging.Dispose();

            Assert.Contains("to the log file", File.ReadAllText(logFile));
            Assert.DoesNotContain(EventLogEntries("DsaTestSource"), e => e.Message.Contains("to the log file"));
        }

        [Fact]
        public void EventLog_DefaultSourceIsDsaService()
        {
            new NoLogging().WriteInfoToEventLog("no logger here", GetType());

            Assert.Contains(EventLogEntries("DSAService"), e => e.EntryType == EventLogEntryType.Information && e.Message.Contains("no logger here"));
        }
    }
}
