/*
 * Keeps a case-insensitive table from console command names to handlers and runs one line at a
 * time against it. SetupConsoleCommands fills the table and stores the save manager.
 * SetupAllGameManagers stores the managers that most handlers look up only when they run, so the
 * two setup calls can come in either order, as long as both come before commands are submitted.
 * SubmitCommand splits the line on spaces, finds the handler by its first word, marks the save as
 * having used a dev cheat and passes the remaining words to the handler as arguments.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// The developer console: a command is a name followed by its arguments, separated by spaces. A
/// number argument given with a sign changes the value by that much; without, it sets the value.
/// </summary>
public static class CheatManager
{
	public enum CheatTestResult
	{
		Pass,
		Fail,
		UnitMarkerParseError,
		UnitNotFound,
		OperationFailed
	}

	/// <summary>
	/// OrdinalIgnoreCase lets "gold" and "GOLD" reach the same handler as "Gold".
	/// </summary>
	private static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);
	private static SaveManager saveManager;
	private static AllGameManagers allGameManagers;

	public static void SetupConsoleCommands(SaveManager setSaveManager, ScreenManager setScreenManager)
	{
		saveManager = setSaveManager;
		// Clearing first means a repeat setup rebuilds the table instead of keeping handlers from
		// before.
		commands.Clear();

		// The current value comes from the save, while the change goes through the run's player
		// manager; with no run managers the ?. skips the change.
		commands["PyreHP"] = args => WithNumber(args, saveManager.GetTowerHP(), delta => RunManagers()?.GetPlayerManager().AdjustTowerHP(delta));
		commands["Gold"] = args => WithNumber(args, saveManager.GetGold(), delta => saveManager.AdjustGold(delta));
		commands["Ember"] = args =>
		{
			PlayerManager playerManager = RunManagers()?.GetPlayerManager();
			if (playerManager != null)
			{
				WithNumber(args, playerManager.GetEnergy(), delta => playerManager.AddEnergy(delta));
			}
		};
		commands["GodEmber"] = args => RunManagers()?.GetPlayerManager().AddEnergy(99);
		// With no argument, or one that is not a number, one card is drawn.
		commands["DrawCards"] = args => CoreManagers()?.GetCardManager().DrawCards(ParseInt(args, 0, 1));
		commands["DiscardAll"] = args =>
		{
			ICoreGameManagers core = CoreManagers();
			if (core != null)
			{
				// DiscardHand is a coroutine, so it only runs once it is started on a
				// MonoBehaviour; the global one serves as host.
				GlobalMonoBehavior.Inst.StartCoroutine(core.GetCardManager().DiscardHand());
			}
		};
		commands["ClearAllAbilityCooldowns"] = args =>
		{
			MonsterManager monsterManager = CoreManagers()?.GetMonsterManager();
			// The null test sits in the loop condition, so with no monster manager the loop runs
			// zero times.
			for (int i = 0; monsterManager != null && i < monsterManager.GetNumCharacters(); ++i)
			{
				monsterManager.GetCharacter(i).SetUnitAbilityCooldown(0);
			}
		};
		commands["EndBattle"] = args =>
		{
			CombatManager combatManager = CoreManagers()?.GetCombatManager();
			if (combatManager != null)
			{
				combatManager.StartCoroutine(combatManager.StopCombat(true));
			}
		};
		// The two ?. operators make GameOver and WinRun do nothing before SetupAllGameManagers, or
		// when there is no game state manager.
		commands["GameOver"] = args => allGameManagers?.GetGameStateManager()?.EndGame(GameStateManager.EndGameReason.Defeat);
		commands["WinRun"] = args => allGameManagers?.GetGameStateManager()?.EndGame(GameStateManager.EndGameReason.Victory);
		commands["SeeAllOneTimeMessages"] = args =>
		{
			foreach (OneTimeMessage message in Enum.GetValues(typeof(OneTimeMessage)))
			{
				if (message != OneTimeMessage.NONE)
				{
					saveManager.MarkOneTimeMessageComplete(message);
				}
			}
		};
		// The words are rejoined with single spaces, because the split dropped the original
		// spacing.
		commands["Warning"] = args => Log.Warning(LogGroups.Engine, "Cheat warning: " + string.Join(" ", args));
		commands["Exception"] = args => Log.Error(LogGroups.Engine, "Cheat error: " + string.Join(" ", args));

		AddGraphicsToggle("MSAA", settings => settings.msaa = !settings.msaa);
		AddGraphicsToggle("AmbientOcclusion", settings => settings.ambientOcclusion = !settings.ambientOcclusion);
		AddGraphicsToggle("MotionBlur", settings => settings.motionBlur = !settings.motionBlur);
		AddGraphicsToggle("Bloom", settings => settings.bloom = !settings.bloom);
		AddGraphicsToggle("FastBloom", settings => settings.fastBloom = !settings.fastBloom);
		AddGraphicsToggle("LightsCastShadows", settings => settings.LightsCastShadows = !settings.LightsCastShadows);
		AddGraphicsToggle("IceRefraction", settings => settings.IceRefraction = !settings.IceRefraction);
		AddGraphicsToggle("EnableAllGraphicsSettings", settings => SetAllGraphics(settings, true));
		AddGraphicsToggle("DisableAllGraphicsSettings", settings => SetAllGraphics(settings, false));
	}

	public static void SetupAllGameManagers(AllGameManagers setAllGameManagers)
	{
		allGameManagers = setAllGameManagers;
	}

	/// <summary>
	/// Runs one console line. A command this build does not have is reported and skipped.
	/// </summary>
	public static void SubmitCommand(string commandLine)
	{
		// A null line counts as empty, and RemoveEmptyEntries keeps repeated spaces from producing
		// empty arguments.
		string[] parts = (commandLine ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
		{
			return;
		}

		if (!commands.TryGetValue(parts[0], out Action<string[]> command))
		{
			Log.Warning(LogGroups.Engine, $"CheatManager: no command '{parts[0]}' in this build");
			return;
		}

		Log.Info(LogGroups.Engine, $"CheatManager: {commandLine}");
		// Only a known command sets the flag, and it is set before the handler runs, even if the
		// handler then finds no managers.
		if (saveManager != null)
		{
			saveManager.WasDevCheatUsed = true;
		}
		// args holds everything after the command name and is empty when the name stands alone.
		string[] args = new string[parts.Length - 1];
		Array.Copy(parts, 1, args, 0, args.Length);
		command(args);
	}

	private static IGameRunManagers RunManagers()
	{
		return allGameManagers != null ? allGameManagers.GetGameRunManagers() : null;
	}

	private static ICoreGameManagers CoreManagers()
	{
		// Core managers are handed out only once the main-scene managers are initialized; before
		// that, callers get null and skip their work.
		return allGameManagers != null && allGameManagers.AreMainSceneOnlyManagersInitialized() ? allGameManagers.GetCoreManagers() : null;
	}

	private static int ParseInt(string[] args, int index, int defaultValue)
	{
		return args.Length > index && int.TryParse(args[index], out int value) ? value : defaultValue;
	}

	/// <summary>
	/// "+3" and "-3" change the value by 3; "3" sets it to 3.
	/// </summary>
	private static void WithNumber(string[] args, int current, Action<int> applyDelta)
	{
		if (args.Length == 0 || !int.TryParse(args[0], out int value))
		{
			Log.Warning(LogGroups.Engine, "CheatManager: a number is needed");
			return;
		}
		// int.TryParse also accepts a leading '+', so the sign is read from the text to tell a
		// change from a set value.
		bool relative = args[0].StartsWith("+") || args[0].StartsWith("-");
		// With current at 10: "+3" gives delta 3 (13), "-3" gives delta -3 (7), and "3" gives
		// delta 3 - 10 = -7, which leaves 3.
		applyDelta(relative ? value : value - current);
	}

	private static void AddGraphicsToggle(string name, Action<PreferencesManager.GraphicsQualitySettings> change)
	{
		commands[name] = args =>
		{
			// Without a preferences manager the toggle does nothing; otherwise the change is
			// followed straight away by Save.
			PreferencesManager preferencesManager = allGameManagers != null ? allGameManagers.GetPreferencesManager() : null;
			if (preferencesManager != null)
			{
				change(preferencesManager.GraphicsQuality);
				preferencesManager.Save();
			}
		};
	}

	private static void SetAllGraphics(PreferencesManager.GraphicsQualitySettings settings, bool enabled)
	{
		settings.msaa = enabled;
		settings.ambientOcclusion = enabled;
		settings.motionBlur = enabled;
		settings.bloom = enabled;
		settings.fastBloom = enabled;
		settings.LightsCastShadows = enabled;
		settings.IceRefraction = enabled;
	}
}
