/*
 * Every public method ends in Write, which puts the level and group in brackets before the
 * message; the params overloads pass through Format first. The asserts write only when their
 * condition is false, Assert at level Assert and AssertWarning at Warning. The options parameter
 * is accepted and never read.
 */
using System;
using System.Runtime.CompilerServices;

namespace LansaLix.Logging
{
	/// <summary>
	/// Writes one line per message to standard output: the level, the group and the message. The caller's member,
	/// file and line are accepted as the calls pass them but not written.
	/// </summary>
	public static class Log
	{
		public static void Debug(LogGroups group, string message, LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Write(LogType.Debug, group.ToString(), message);
		}

		public static void Debug(LogGroups group, string format, params object[] args)
		{
			Write(LogType.Debug, group.ToString(), Format(format, args));
		}

		public static void Info(LogGroups group, string message, LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Write(LogType.Info, group.ToString(), message);
		}

		public static void Info(LogGroups group, string format, params object[] args)
		{
			Write(LogType.Info, group.ToString(), Format(format, args));
		}

		public static void Warning(LogGroups group, string message, LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Write(LogType.Warning, group.ToString(), message);
		}

		public static void Warning(LogGroups group, string format, params object[] args)
		{
			Write(LogType.Warning, group.ToString(), Format(format, args));
		}

		public static void Warning(Channel[] channels, string message, LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			// The channels are joined with commas into the group field, so UI and Audio give
			// "[Warning][UI,Audio] message". A null array makes Array.ConvertAll throw
			// ArgumentNullException.
			Write(LogType.Warning, string.Join(",", Array.ConvertAll(channels, c => c.group.ToString())), message);
		}

		public static void Error(LogGroups group, string message, LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Write(LogType.Error, group.ToString(), message);
		}

		public static void Error(LogGroups group, string format, params object[] args)
		{
			Write(LogType.Error, group.ToString(), Format(format, args));
		}

		/// <summary>
		/// A failed assert is logged, never thrown, so the caller goes on.
		/// </summary>
		public static void Assert(bool condition, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (!condition)
			{
				Write(LogType.Assert, LogGroups.Engine.ToString(), "Assertion failed in " + methodName + " (" + System.IO.Path.GetFileName(filePath) + ":" + lineNumber + ")");
			}
		}

		public static void Assert(bool condition, LogGroups group, string message = "Assertion failed", LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (!condition)
			{
				// Unlike the first Assert, this one writes no caller details, and the message
				// defaults to "Assertion failed".
				Write(LogType.Assert, group.ToString(), message);
			}
		}

		public static void Assert(bool condition, LogGroups group, string format, params object[] args)
		{
			if (!condition)
			{
				Write(LogType.Assert, group.ToString(), Format(format, args));
			}
		}

		public static void AssertWarning(bool condition, LogGroups group, string message, LogOptions options = LogOptions.None, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (!condition)
			{
				Write(LogType.Warning, group.ToString(), message);
			}
		}

		public static void LogAType(LogType type, LogGroups group, string format, params object[] args)
		{
			// The caller picks the level, and this is the only method that can write at
			// LogType.Exception.
			Write(type, group.ToString(), Format(format, args));
		}

		private static string Format(string format, object[] args)
		{
			// With no arguments the format comes back untouched, so "{0}" stays "{0}". With the
			// arguments 3 and 5, "{0} of {1}" becomes "3 of 5". A placeholder past the last
			// argument makes string.Format throw FormatException.
			return args == null || args.Length == 0 ? format : string.Format(format, args);
		}

		private static void Write(LogType type, string group, string message)
		{
			// Enum ToString gives the member's name, so a Warning in UI with the message x writes
			// "[Warning][UI] x".
			Console.Out.WriteLine("[" + type + "][" + group + "] " + message);
		}
	}
}
