using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using LansaLix.Logging;
using UnityEngine;

public static class CoreUtil
{
	/// <summary>
	/// A wait for WaitUntilOrBreak gives up after this many seconds of real time, so that a condition that never
	/// comes true does not hold the game forever.
	/// </summary>
	private const float WaitUntilBreakSeconds = 30f;

	private sealed class WaitForScaledSeconds : CustomYieldInstruction
	{
		private readonly float endTime;

		public WaitForScaledSeconds(float seconds)
		{
			endTime = Time.time + seconds;
		}

		public override bool keepWaiting
		{
			get { return Time.time < endTime; }
		}
	}

	private sealed class WaitUntilOrTimeout : CustomYieldInstruction
	{
		private readonly Func<bool> condition;
		private readonly float breakTime;
		private readonly string caller;

		public WaitUntilOrTimeout(Func<bool> condition, string caller)
		{
			this.condition = condition;
			this.caller = caller;
			breakTime = Time.realtimeSinceStartup + WaitUntilBreakSeconds;
		}

		public override bool keepWaiting
		{
			get
			{
				if (condition())
				{
					return false;
				}
				if (Time.realtimeSinceStartup >= breakTime)
				{
					Log.Warning(LogGroups.Engine, "WaitUntilOrBreak gave up after " + WaitUntilBreakSeconds + " s in " + caller);
					return false;
				}
				return true;
			}
		}
	}

	// The build this code runs as: the full desktop game, outside the editor, on no store platform.
	public static bool IsEditor()
	{
		return false;
	}

	public static bool IsProductionBuild()
	{
		return true;
	}

	public static bool IsDemoBuild()
	{
		return false;
	}

	public static bool IsPaxDemoBuild()
	{
		return false;
	}

	public static bool IsSteamBuild()
	{
		return false;
	}

	public static bool IsSwitchBuild()
	{
		return false;
	}

	/// <summary>
	/// A wait of the given scaled time; none at all when it is zero or less. Simulations that run routines to
	/// their end at once (EnumeratorStack) pass over it.
	/// </summary>
	public static CustomYieldInstruction WaitForSecondsOrBreak(float seconds, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
	{
		return new WaitForScaledSeconds(seconds);
	}

	/// <summary>
	/// Waits until the condition holds, or breaks off (with a warning) when it has not after a long while.
	/// </summary>
	public static CustomYieldInstruction WaitUntilOrBreak(Func<bool> condition, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
	{
		return new WaitUntilOrTimeout(condition, Path.GetFileName(filePath) + ":" + lineNumber);
	}

	/// <summary>
	/// True when min &lt;= value &lt;= max.
	/// </summary>
	public static bool INRANGE(this int value, int min, int max)
	{
		return value >= min && value <= max;
	}

	public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
	{
		if (value.CompareTo(min) < 0)
		{
			return min;
		}
		return value.CompareTo(max) > 0 ? max : value;
	}

	/// <summary>
	/// Deletes the oldest files matching the pattern until at most maxFiles remain.
	/// </summary>
	public static void DeleteExcessFilesInDir(string directory, string searchPattern, int maxFiles)
	{
		if (!Directory.Exists(directory))
		{
			return;
		}
		FileInfo[] files = new DirectoryInfo(directory).GetFiles(searchPattern).OrderByDescending(file => file.LastWriteTimeUtc).ToArray();
		for (int i = maxFiles; i < files.Length; i++)
		{
			try
			{
				files[i].Delete();
			}
			catch (IOException ex)
			{
				Log.Warning(LogGroups.Save, "Could not delete " + files[i].FullName + ": " + ex.Message);
			}
		}
	}
}
