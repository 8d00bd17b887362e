using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// An exception (or an info message carried by an exception) and where it was recorded
    /// </summary>
    [XmlRoot("DSAEvent", Namespace = "https://www.intel.com")]
    public class TelemetryEventException : TelemetryEventBase
    {
        public TelemetryEventTypes EventType { get; set; }

        private string _moduleName;
        [XmlElement(IsNullable = true)]
        public string ModuleName
        {
            get
            {
                return _moduleName;
            }
            set
            {
                _moduleName = value?.RemoveNewLines().Truncate(100);
            }
        }

        private string _typeName;
        [XmlElement(IsNullable = true)]
        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                _typeName = value?.RemoveNewLines().Truncate(200);
            }
        }

        public bool FromIntegrationBridge { get; set; }

        private string _methodName;
        [XmlElement(IsNullable = true)]
        public string MethodName
        {
            get
            {
                return _methodName;
            }
            set
            {
                _methodName = value?.RemoveNewLines().Truncate(100);
            }
        }

        private string _exceptionType;
        [XmlElement(IsNullable = true)]
        public string ExceptionType
        {
            get
            {
                return _exceptionType;
            }
            set
            {
                _exceptionType = value?.RemoveNewLines().Truncate(200);
            }
        }

        private string _message;
        [XmlElement(IsNullable = true)]
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value?.RemoveNewLines().Truncate(1000);
            }
        }

        private string _stackTrace;
        [XmlElement(IsNullable = true)]
        public string StackTrace
        {
            get
            {
                return _stackTrace;
            }
            set
            {
                // The stack trace also loses its new lines, so its frames are no longer on
                // separate lines. The 8000 cap keeps the event bounded.
                _stackTrace = value?.RemoveNewLines().Truncate(8000);
            }
        }

        /// <summary>
        /// Defaults to the Exception id. When an Info event is read back, the serialized EventId
        /// then replaces it.
        /// </summary>
        public TelemetryEventException()
        {
            EventId = TelemetryEventIds.Exception;
        }

        /// <summary>
        /// Only the Info event type gets the Info event id. Every other event type is recorded
        /// under the Exception id, so a new event type added later falls under Exception too.
        /// </summary>
        public TelemetryEventException(TelemetryEventTypes eventType, string moduleName, string typeFullName, bool fromIntegrationBridge, string callingMemberName, Exception ex, string dsaVersion)
            : base(eventType == TelemetryEventTypes.Info ? TelemetryEventIds.Info : TelemetryEventIds.Exception, dsaVersion)
        {
            EventType = eventType;
            ModuleName = moduleName;
            // TypeName and ExceptionType are capped at 200 characters, and ModuleName and
            // MethodName at 100, so long namespaced type names keep more text.
            TypeName = typeFullName;
            FromIntegrationBridge = fromIntegrationBridge;
            MethodName = callingMemberName;
            // ex may be null, for example for an info message with no exception. ExceptionType,
            // Message and StackTrace then stay null.
            ExceptionType = ex?.GetType().FullName;
            Message = ex?.Message;
            StackTrace = ex?.StackTrace;
        }
    }
}
