using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Helpers
{
	/// <summary>
	/// Helpers shared across solutions. Every SafeLog method never lets an exception reach the
	/// caller.
	/// </summary>
	public static class CrossSolutionCommon
	{
		/// <summary>
		/// Maximum input length accepted by Common.AddDsaToPathIfNeeded.
		/// </summary>
		public const int DIRECTORY_SIZE_LIMIT = 256;		

		// Lists the patterns that should be included in the extension 
		public static readonly List<Regex> IncludedHardwareIdPatterns = new List<Regex> {
			// These are the most specific entries so we want them to be checked first
			new Regex("VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+&SUBSYS_[0-9a-zA-Z]+&REV_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+&SUBSYS_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("VID_[0-9a-zA-Z]+&PID_[0-9a-zA-Z]+&REV_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("VID_[0-9a-zA-Z]+&PID_[0-9a-zA-Z]+&SID_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("VID_[0-9a-zA-Z]+&PID_[0-9a-zA-Z]+&MI_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("VID_[0-9a-zA-Z]+&PID_[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase),
			new Regex("NTN[0-9a-zA-Z]+", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)
		};

		/// <summary>
		/// Replaces parenthesized trademark indicators with their unicode counterparts.
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static string FixSymbols(string input) {
			// Null returns null because ?. skips the whole chain. "Intel(R) Core(TM)" becomes
			// "Intel® Core™".
			return input?.Replace("(R)", "®").Replace("(r)", "®").Replace("(TM)", "™").Replace("(tm)", "™").Replace("(Tm)", "™").Replace("(tM)", "™");
		}

		/// <summary>
		/// Takes a string and returns the string with the characters in reverse order. Returns null if passed null
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string Reverse(string text) {
			if (text == null) {
				return null;
			}
			// Reverses UTF-16 code units, so a surrogate pair comes out split and reversed.
			char[] charArray = text.ToCharArray();
			Array.Reverse(charArray);
			return new string(charArray);
		}

		/// <summary>
		/// Takes an even length string and returns a string with the first two characters reversed, the
		/// next two characters reversed, etc.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string PairwiseReverse(string text) {
			if (text == null) {
				return null;
			}
			// "ABCD" becomes "BADC", and an empty string stays empty. An odd length throws a plain
			// Exception.
			if (text.Length % 2 != 0) {
				throw new Exception();
			}
			StringBuilder sb = new StringBuilder();
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i += 2) {
				sb.Append(chars[i + 1]);
				sb.Append(chars[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// This is a wrapper for log error with the message prepended to the exception
		/// </summary>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		/// <param name="type"></param>
		public static void SafeLogError(string message, Exception ex, Type type, [CallerMemberName]string callingMemberName = "") {
			try {
				// The main log is used only when it is an active LoggingController. Otherwise, or
				// if writing to it throws, the message goes to the Windows event log instead.
				if (Logging != null && Logging is LoggingController && Logging.IsActive) {
					Logging.TraceError(message, ex, type, callingMemberName);
					return;
				}
			} catch { //NOSONAR
			}

			try {
				// The exception is appended as "message: ex" because the event log entry takes a
				// single string.
				EventLogHelper.WriteErrorToEventLog(String.Format("{0}: {1}", message, ex), type, callingMemberName);
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// This is a wrapper for log error that catches any exception when logging fails
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="type"></param>
		public static void SafeLogError(Exception ex, Type type, [CallerMemberName]string callingMemberName = "") {
			try {
				if (Logging != null && Logging is LoggingController && Logging.IsActive) {
					Logging.TraceError(ex, type, callingMemberName);
					return;
				}
			} catch { //NOSONAR
			}

			try {
				EventLogHelper.WriteErrorToEventLog(ex.ToString(), type, callingMemberName);
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// This is a wrapper for log errro that catches any exception when logging fails
		/// </summary>
		public static void SafeLogError(string message, Type type, [CallerMemberName]string callingMemberName = "") {
			try {
				if (Logging != null && Logging is LoggingController && Logging.IsActive) {
					Logging.TraceError(message, type, callingMemberName);
					return;
				}
			} catch { //NOSONAR
			}

			try {
				EventLogHelper.WriteErrorToEventLog(message, type, callingMemberName);
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// This is a wrapper for log warning with the message prepended to the exception
		/// </summary>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		/// <param name="type"></param>
		public static void SafeLogWarning(string message, Exception ex, Type type, [CallerMemberName]string callingMemberName = "") {
			try {
				if (Logging != null && Logging is LoggingController && Logging.IsActive) {
					Logging.TraceWarning(message, ex, type, callingMemberName);
					return;
				}
			} catch { //NOSONAR
			}

			try {
				EventLogHelper.WriteWarningToEventLog(String.Format("{0}: {1}", message, ex), type, callingMemberName);
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// This is a wrapper for log warning that catches any exception when logging fails
		/// </summary>
		public static void SafeLogWarning(string message, Type type, [CallerMemberName]string callingMemberName = "") {
			try {
				if (Logging != null && Logging is LoggingController && Logging.IsActive) {
					Logging.TraceWarning(message, type, callingMemberName);
					return;
				}
			} catch { //NOSONAR
			}

			try {
				EventLogHelper.WriteWarningToEventLog(message, type, callingMemberName);
			} catch { //NOSONAR
			}
		}

		/// <summary>
		/// This is a wrapper for log info that catches any exception when logging fails
		/// </summary>
		public static void SafeLogInfo(string message, Type type, [CallerMemberName]string callingMemberName = "") {
			try {
				if (Logging != null && Logging is LoggingController && Logging.IsActive) {
					Logging.TraceInformation(message, type, callingMemberName);
					return;
				}
			} catch { //NOSONAR
			}

			try {
				EventLogHelper.WriteInfoToEventLog(message, type, callingMemberName);
			} catch { //NOSONAR
			}
		}

	}
}
