using Intel.DSA.Common.Rules;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Writes telemetry events as XML through an ITelemetryWriter. Recording methods return
    /// silently on null or blank input, and XML conversion failures are swallowed.
    /// </summary>
    public class TelemetryController : ITelemetry
    {
        private readonly ITelemetryWriter _telemetryWriter;
        private readonly string _dsaVersion;

        // Format used for writing timestamps into Windows event log.
        public static readonly string XML_TIMESTAMP_FORMAT = "M/d/yyyy HH:mm:ss.fff";
        /// <summary>
        /// Win32 disk-full codes wrapped as HRESULTs. unchecked is needed because the values exceed
        /// int.MaxValue.
        /// </summary>
        public static readonly int HR_ERROR_HANDLE_DISK_FULL = unchecked((int)0x80070027);
        public static readonly int HR_ERROR_DISK_FULL = unchecked((int)0x80070070);
        /// <summary>
        /// Matches a percent sign followed by digits, capturing the digits as "num".
        /// </summary>
        private static readonly Regex _illegalEventDataPattern = new Regex(@"%(?<num>\d+)", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Uses a NoTelemetry writer and leaves _dsaVersion null.
        /// </summary>
        public TelemetryController()
        {
            _telemetryWriter = new NoTelemetry();
        }

        public TelemetryController(ITelemetryWriter telemetryWriter, string dsaVersion)
        {
            this._telemetryWriter = telemetryWriter;
            this._dsaVersion = dsaVersion;
        }

        public static string ConvertTelemetryObjectToEventSafeXml(TelemetryEventBase telemetryObject)
        {
            try
            {
                var serializer = new XmlSerializer(telemetryObject.GetType());
                // No XML declaration, so the string begins directly with the root element.
                var xmlSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };
                StringWriter stringWriter = null;
                try
                {
                    stringWriter = new StringWriter();
                    using (var xmlWriter = XmlWriter.Create(stringWriter, xmlSettings))
                    {
                        serializer.Serialize(xmlWriter, telemetryObject);
                        // In the replacement, "$$" is a literal dollar and "${num}" the captured
                        // digits, so "%12" becomes "$12".
                        var xmlString = stringWriter.ToString();

                        // This is a dirty workaround for a bug in event log reading / event viewer
                        // when a event data value is written which matches the pattern %0, it does not
                        // resolve correctly in the event viewer, but does anywhere if read by
                        //  API. This replaces the % with $ and keeps the numeric value so it resolves correctly
                        xmlString = _illegalEventDataPattern.Replace(xmlString, "$$${num}");
                        // Event data (xml that is written to the event) has a size limit of 31839.
                        // Xml that is too large is not written.
                        if (xmlString.Length > LoggingHelper.MAX_EVENT_LOG_ENTRY_LENGTH)
                        {
                            // Oversized XML yields null rather than a truncated document, and
                            // callers pass that null to WriteEvent.
                            return null;
                        }

                        return xmlString;
                    }
                }
                finally
                {
                    stringWriter.Dispose();
                }
            }
            catch
            {
                // ignored, telemetry failures should not cause failure by itself
            }

            // Any serialization failure also ends here with null.
            return null;
        }

        public void SetOsId(string osId)
        {
            try
            {
                // Writes under HKLM, and any failure, including lack of access, is dropped.
                Global.Registry.SetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "DsaId", osId);
            }
            catch
            {
                // ignored, telemetry failures should not cause failure by itself
            }
        }

        public void RecordAppInstall(string installResult, TelemetryInstallerType source)
        {
            // A blank result is not recorded.
            if (string.IsNullOrWhiteSpace(installResult)) { return; }
            var telemetry = new TelemetryEventAppInstall(installResult, source, this._dsaVersion);

            var eventXml = ConvertTelemetryObjectToEventSafeXml(telemetry);
            _telemetryWriter.WriteEvent(eventXml, telemetry.EventId);
        }

        public void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source)
        {
            if (string.IsNullOrWhiteSpace(uninstallResult)) { return; }
            var telemetry = new TelemetryEventAppUninstall(uninstallResult, source, this._dsaVersion);

            var eventXml = ConvertTelemetryObjectToEventSafeXml(telemetry);
            _telemetryWriter.WriteEvent(eventXml, telemetry.EventId);
        }

        public void RecordAppUpgrade(string upgradeResult, string previousVersion, TelemetryInstallerType source)
        {
            // An upgrade is recorded only when both the result and the previous version are
            // present.
            if (string.IsNullOrWhiteSpace(upgradeResult) || string.IsNullOrWhiteSpace(previousVersion)) { return; }
            var telemetry = new TelemetryEventAppUpgrade(previousVersion, upgradeResult, source, this._dsaVersion);

            var eventXml = ConvertTelemetryObjectToEventSafeXml(telemetry);
            _telemetryWriter.WriteEvent(eventXml, telemetry.EventId);
        }

        public void RecordDownload(TelemetryUpdateDetails details)
        {
            if (details == null) { return; }

            var telemetry = new TelemetryEventUpdateDownload(details, this._dsaVersion);
            String eventXml = ConvertTelemetryObjectToEventSafeXml(telemetry);
            _telemetryWriter.WriteEvent(eventXml, telemetry.EventId);

            // The summary event is written first. Each sub-event is then serialized and
            // size-checked on its own, so one oversized sub-event does not affect the others.
            foreach (var updateEvent in telemetry.SubEvents)
            {
                eventXml = ConvertTelemetryObjectToEventSafeXml(updateEvent);
                _telemetryWriter.WriteEvent(eventXml, updateEvent.EventId);
            }
        }

        public void RecordInstall(TelemetryUpdateDetails details)
        {
            if (details == null) { return; }

            var telemetry = new TelemetryEventUpdateInstall(details, this._dsaVersion);
            var eventXml = ConvertTelemetryObjectToEventSafeXml(telemetry);
            _telemetryWriter.WriteEvent(eventXml, telemetry.EventId);

            foreach (var updateEvent in telemetry.SubEvents)
            {
                eventXml = ConvertTelemetryObjectToEventSafeXml(updateEvent);
                _telemetryWriter.WriteEvent(eventXml, updateEvent.EventId);
            }
        }

        public void RecordException(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "")
        {
            RecordEvent(TelemetryEventTypes.Exception, ex, type, fromIntegrationBridge, callingMemberName);
        }

        public void RecordInfo(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "")
        {
            RecordEvent(TelemetryEventTypes.Info, ex, type, fromIntegrationBridge, callingMemberName);
        }

        private void RecordEvent(TelemetryEventTypes eventType, Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "")
        {
            if (ex == null || type == null) { return; }

            // Module.Name is the file name only, such as "Foo.dll".
            var moduleName = type.Module.Name;

            // If type is passed as tag-based type (eg: <PrivateImplementationDetails>{CEC722C0-EED4-49B2-A64E-16AC8B5A40DE]]),
            // then set it to DSARulesCurrent.dll for it to be transmitted without decryption.
            if (moduleName.StartsWith("<") && moduleName.EndsWith(">"))
            {
                moduleName = "DSARulesCurrent.dll";
            }

            // Disk-full IO errors and OutOfMemoryException are dropped before any event object is
            // built.
            if (IsDiskFullException(ex))
            {
                return;
            }

            if (ex is OutOfMemoryException)
            {
                return;
            }

            var telemetry = new TelemetryEventException(eventType, moduleName, type.FullName, fromIntegrationBridge, callingMemberName, ex, this._dsaVersion);
            var eventXml = ConvertTelemetryObjectToEventSafeXml(telemetry);
            _telemetryWriter.WriteEvent(eventXml, telemetry.EventId);
        }

        public bool IsDiskFullException(Exception ex)
        {
            // Only an IOException carrying one of the two codes counts. The HResult alone is not
            // enough.
            return (ex is IOException && (ex.HResult == HR_ERROR_HANDLE_DISK_FULL || ex.HResult == HR_ERROR_DISK_FULL));
        }

        public void RecordSnapshot(TelemetrySnapshot snapshot, bool secureDirectory)
        {
            if (snapshot == null) { return; }

            try
            {
                // Mutates the caller's snapshot by overwriting OS and DSAVersion before
                // serializing.
                snapshot.OS = new TelemetryOSDetails();
                snapshot.DSAVersion = this._dsaVersion;

                var xmlSerializer = new XmlSerializer(typeof(TelemetrySnapshot));
                Utf8StringWriter stringWriter = null;
                try
                {
                    // Unlike event XML, the declaration is kept, and neither the "%" replacement
                    // nor the length limit applies.
                    stringWriter = new Utf8StringWriter();
                    using (var xmlWriter = XmlWriter.Create(stringWriter))
                    {
                        xmlSerializer.Serialize(xmlWriter, snapshot);
                        _telemetryWriter.WriteSnapshot(stringWriter.ToString(), secureDirectory);
                    }
                }
                finally
                {
                    stringWriter.Dispose();
                }
            }
            catch
            {
                // ignored, telemetry failures should not cause failure by itself
            }
        }

        public bool GetOptIn()
        {
            // Get the opt-in from registry
            int? optInInt;
            try
            {
                // Opted in only when Consent reads exactly 1. A missing value, any other number or
                // a read error all mean opted out.
                optInInt = Global.Registry.GetIntValue(RegistryHive.LocalMachine, "SOFTWARE\\Intel\\SUR\\ICIP", "Consent");
            }
            catch
            {
                optInInt = null;
            }
            return optInInt == 1;
        }

        /// <summary>
        /// Prefers the throwing method when IsDsaCode accepts its module. Otherwise it searches the
        /// stack trace text, and falls back to the caller's type and member.
        /// </summary>
        public void GetExceptionLocation(Exception exception, Type callingType, out string methodName, out Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsDsaCode(exception.TargetSite?.DeclaringType.Module.Name))
            {
                type = exception.TargetSite.DeclaringType;
                methodName = exception.TargetSite.Name;
            }
            else
            {
                methodName = callingMemberName;
                type = callingType;
                try
                {
                    var stack = exception.StackTrace;
                    if (stack is null) { return; } // Can happen when the exception is created but not thrown (eg. TelemetryTests.Record_Exception_No_Stack_Trace)
                    if (!GetDsaTypeAndMethodFromStackTrace(stack, out type, out methodName))
                    {
                        methodName = callingMemberName;
                        type = callingType;
                    }
                }
                catch
                {
                    // If anything fails, use the calling member name
                    methodName = callingMemberName;
                    type = callingType;
                }
            }
        }

        private static bool IsDsaCode(string moduleName)
        {
            // A prefix test only. It is applied both to module names and to stack frame text,
            // which begins with the namespace.
            return moduleName != null && (moduleName.StartsWith("DSA") || moduleName.StartsWith("Intel.DSA"));
        }

        public static bool GetDsaTypeAndMethodFromStackTrace(string stack, out Type type, out string methodName)
        {
            type = null;
            methodName = null;

            // Frames are split on CRLF only.
            var lineStrings = stack.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var codeLocation = "";
            foreach (var lineString in lineStrings)
            {
                var line = lineString.TrimStart();
                line = line.Substring(line.IndexOf(" ") + 1); // Strip off the "at" at the start

                // When a lazy task is awaited, there can be multiple lines of framework code before
                // our code, strip away lines of code that don't start with DSA
                if (IsDsaCode(line))
                {
                    codeLocation = line;
                    break;
                }
            }

            if (codeLocation.Length == 0)
            {
                return false;
            }

            // "Ns.Outer.Method(String s)" gives methodDot "Ns.Outer.Method", methodName "Method"
            // and typeName "Ns.Outer". A frame without "(" throws here, and GetExceptionLocation
            // catches it.
            var methodDot = codeLocation.Substring(0, codeLocation.IndexOf("("));
            methodName = methodDot.Substring(methodDot.LastIndexOf(".") + 1);
            var typeName = methodDot.Substring(0, methodDot.Length - methodName.Length - 1);
            // For "Ns.Type..ctor(", the last-dot split gives methodName "ctor" and typeName
            // "Ns.Type.", so the extra period is trimmed.
            if (typeName.EndsWith(".")) // pick off possible trailing period
            {
                typeName = typeName.Substring(0, typeName.Length - 1);
            }

            // Without an assembly name, Type.GetType searches only the calling assembly and
            // mscorlib.
            type = Type.GetType(typeName);
            if (type == null)
            {
                // Intel.DSA.Common.ClientUtilities is the version loaded if type.GetType is called from DSAAppData, but the
                // actual typeName text from the stack trace is ambiguous if type.GetType is called in another module
                // So we loop through all loaded assemblies looking for a matching one
                // This pattern is thus used anywhere we want to call Type.GetType on a stack trace
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        // The first assembly that resolves the name wins.
                        type = asm.GetType(typeName);
                        if (type != null) { break; }
                    }
                    catch
                    {
                        // Some assemblies don't return their types properly, just ignore these
                    }
                }
            }
            return type != null;
        }

        /// <summary>
        /// Reports UTF-8 so that XmlWriter writes encoding="utf-8" in the declaration instead of
        /// utf-16.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
