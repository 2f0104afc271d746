/*
 * Extension methods that map each RunType to its save file name and to the progression and game
 * features it allows. Each answer comes from a switch or comparison on the run type, and nothing
 * is stored.
 */
using LansaLix;
using LansaLix.Logging;
using PelneVia;

public static class RunTypeUtil
{
	/// <summary>
	/// Class and Custom share one save file. Share needs the code, so code ABC gives
	/// save-shareCode-ABC. An unlisted type logs an error and gets save-none.
	/// </summary>
	public static string GetFileName(this RunType runType, string sharecode = "")
	{
		switch (runType)
		{
		case RunType.Class:
		case RunType.Custom:
			return "save-singlePlayer";
		case RunType.Daily:
			return "save-dailyChallenge";
		case RunType.Share:
			Log.Assert(!string.IsNullOrEmpty(sharecode), LogGroups.Engine, "Must pass in a sharecode to create the RunType.Share file name");
			return $"save-shareCode-{sharecode}";
		case RunType.EditorSaveGame:
			return "save-editorLaunchSave";
		case RunType.MalickaChallenge:
			return "save-malickaChallenge";
		default:
			Log.Error(LogGroups.Engine, $"No file name for this run type: {runType}");
			return "save-none";
		}
	}

	public static bool IsMultiplayer(this RunType runType)
	{
		// True for the RunType whose value is 0 and for Share.
		if (runType != 0)
		{
			return runType == RunType.Share;
		}
		return true;
	}

	public static bool DoesConsiderAllClansUnlocked(this RunType runType)
	{
		switch (runType)
		{
		case RunType.Daily:
		case RunType.Share:
		case RunType.MalickaChallenge:
			return true;
		default:
			return false;
		}
	}

	public static ClassData.ClanEra GetClansThatCanBeDescribed(this RunType runType)
	{
		if (!runType.IsMultiplayer())
		{
			// Runs that are not multiplayer may describe only Young-era clans.
			return ClassData.ClanEra.Young;
		}
		return ClassData.ClanEra.All;
	}

	public static bool AllowXPGain(this RunType runType)
	{
		// True for Class, Custom, Share, MalickaChallenge and Daily, so EditorSaveGame gains no
		// XP. AllowUnlockProgression uses the same set.
		if (runType != RunType.Class && runType != RunType.Custom && runType != RunType.Share && runType != RunType.MalickaChallenge)
		{
			return runType == RunType.Daily;
		}
		return true;
	}

	public static bool AllowUnlockProgression(this RunType runType)
	{
		if (runType != RunType.Class && runType != RunType.Custom && runType != RunType.Share && runType != RunType.MalickaChallenge)
		{
			return runType == RunType.Daily;
		}
		return true;
	}

	public static bool AllowCovenantProgression(this RunType runType)
	{
		return runType == RunType.Class;
	}

	public static bool AllowCardMastery(this RunType runType)
	{
		// Mastery counts only in Class and Daily runs.
		if (runType != RunType.Class)
		{
			return runType == RunType.Daily;
		}
		return true;
	}

	public static bool AllowEndless(this RunType runType)
	{
		return runType == RunType.Class;
	}

	public static bool AllowWinStreak(this RunType runType)
	{
		return runType == RunType.Class;
	}

	public static bool AllowPlayerStats(this RunType runType)
	{
		return runType == RunType.Class;
	}

	public static bool AllowLogbookVictory(this RunType runType)
	{
		return runType == RunType.Class;
	}

	public static bool AllowTrueFinalBoss(this RunType runType)
	{
		// Class, Share and Custom runs can reach the true final boss.
		if (runType != RunType.Class && runType != RunType.Share)
		{
			return runType == RunType.Custom;
		}
		return true;
	}

	public static bool AllowRestartBattle(this RunType runType)
	{
		// Every run type allows restarting a battle.
		return true;
	}
}
