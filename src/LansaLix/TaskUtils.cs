using System.Runtime.CompilerServices;
using LansaLix.Logging;

namespace LansaLix
{
	public static class TaskUtils
	{
		/// <summary>
		/// Logs a failed assert with the condition's text and where it is (as the call passes them).
		/// </summary>
		public static void Assert(bool condition, string conditionText, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (!condition)
			{
				Log.Assert(false, LogGroups.Engine, "Assert failed: " + conditionText + " (" + filePath + ":" + lineNumber + ")");
			}
		}
	}
}
