/*
 * Passes log messages to subscribers of the static LogMessageEvent. Every overload ends in the
 * ExceptionInfo variant, which does nothing when no handler is attached.
 */
using Jalvador.BaseLib;
using System;

namespace Jalvador.SharedLibrary {
	public class Logger {
		public delegate void LogMessageDelegate(LogMessageType type, string message, ExceptionInfo error, LogMessageSystemInfo logMessageSystemInfo);
		public static event LogMessageDelegate LogMessageEvent;

		public static void LogMessage(LogMessageType type, string message, LogMessageSystemInfo logMessageSystemInfo = LogMessageSystemInfo.None) {
			LogMessage(type, message, ExceptionInfo.FromException(null), logMessageSystemInfo);
		}

		public static void LogMessage(LogMessageType type, string message, Exception error, LogMessageSystemInfo logMessageSystemInfo = LogMessageSystemInfo.None) {
			LogMessage(type, message, ExceptionInfo.FromException(error), logMessageSystemInfo);
		}

		/// <summary>
		/// Logs an exception, with its message, as an exception.
		/// </summary>
		public static void LogException(Exception error) {
			// A null error gives a null message, and the message is still raised.
			LogMessage(LogMessageType.Error, error?.Message, error);
		}

		public static void LogMessage(LogMessageType type, string message, ExceptionInfo errorInfo, LogMessageSystemInfo logMessageSystemInfo = LogMessageSystemInfo.None) {
			// The handler is copied to a local first, so a handler removed between the check and
			// the call cannot cause a null invocation.
			LogMessageDelegate del = LogMessageEvent;
			if (del != null) {
				del(type, message, errorInfo, logMessageSystemInfo);
			}
		}
	}
}
