using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// The base class for the application and all service classes to implement standard trace logging.
    /// Entries are only written while Global.Logging is set and active.
    /// The static methods TraceMethodStart() and TraceMethodEnd() can also be used directly with a supplied Type.
    /// </summary>
    public class LoggingBaseClass
    {
        #region DSA Service, GUI App Subclass Methods

        /// <summary>
        /// Traces (logs) a method start for the supplied Type and any supplied data or identifier.
        /// </summary>
        /// <param name="type">The calling class/object Type.</param>
        /// <param name="data">The associated data or identifier.</param>
        /// <param name="callingMemberName">The method, property, or other member.</param>
        public static void TraceMethodStart(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            // Log the method start entry
            if (Global.Logging != null && Global.Logging.IsActive)
                Global.Logging.TraceInformation("Start", data, type, callingMemberName);
        }

        /// <summary>
        /// Traces (logs) a method end for the supplied Type and any supplied data or identifier.
        /// </summary>
        /// <param name="type">The calling class/object Type.</param>
        /// <param name="data">The associated data or identifier.</param>
        /// <param name="callingMemberName">The method, property, or other member.</param>
        public static void TraceMethodEnd(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            // Log the method end entry
            if (Global.Logging != null && Global.Logging.IsActive)
                Global.Logging.TraceInformation("End", data, type, callingMemberName);
        }

        /// <summary>
        /// Traces (logs) a method end for the supplied Type and any supplied data or identifier.
        /// </summary>
        /// <param name="type">The calling class/object Type.</param>
        /// <param name="data">The associated data or identifier.</param>
        /// <param name="callingMemberName">The method, property, or other member.</param>
        public static void TraceMethodEnd(Type type, object data, [CallerMemberName] string callingMemberName = "")
        {
            // Log the method end entry
            TraceMethodEnd(type, (data == null) ? string.Empty : data.ToString(), callingMemberName);
        }

        #endregion

        #region DSA Service Subclass Methods

        /// <summary>
        /// Traces (logs) a method start for the supplied data or identifier.
        /// </summary>
        /// <param name="data">The associated data or identifier.</param>
        /// <param name="callingMemberName">The method, property, or other member.</param>
        protected void TraceMethodStart(string data = "", [CallerMemberName] string callingMemberName = "")
        {
            // Log the method start entry
            TraceMethodStart(this.GetType(), data, callingMemberName);
        }

        /// <summary>
        /// Traces (logs) a method end for the supplied data or identifier.
        /// </summary>
        /// <param name="data">The associated data or identifier.</param>
        /// <param name="callingMemberName">The method, property, or other member.</param>
        protected void TraceMethodEnd(string data = "", [CallerMemberName] string callingMemberName = "")
        {
            // Log the method end entry
            TraceMethodEnd(this.GetType(), data, callingMemberName);
        }

        /// <summary>
        /// Traces (logs) a method end for the supplied data or identifier.
        /// </summary>
        /// <param name="data">The associated data or identifier.</param>
        /// <param name="callingMemberName">The method, property, or other member.</param>
        protected void TraceMethodEnd(object data, [CallerMemberName] string callingMemberName = "")
        {
            // Log the method end entry
            TraceMethodEnd(this.GetType(), (data == null) ? string.Empty : data.ToString(), callingMemberName);
        }
        #endregion
    }
}
