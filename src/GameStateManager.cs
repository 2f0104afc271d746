using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Takes the game from the menus into a run and out of it again: new runs, continued runs, the
/// end of a run, and the unlocks waiting to be shown.
/// </summary>
public sealed class GameStateManager : MonoBehaviour, IProvider, IClient
{
	public enum EndGameReason
	{
		Defeat,
		Victory,
		Abandon
	}

	/// <summary>
	/// Marks a tutorial sequence in progress while it is held; it ends when disposed.
	/// </summary>
	public struct FtueSequenceActive : IDisposable
	{
		private bool active;

		public FtueSequenceActive SetActive()
		{
			if (!active)
			{
				active = true;
				activeFtueSequences++;
			}
			return this;
		}

		public void Dispose()
		{
			if (active)
			{
				active = false;
				activeFtueSequences--;
			}
		}
	}

	private static int activeFtueSequences;

	private SaveManager saveManager;
	private ScreenManager screenManager;

	public static bool IsFtueSequenceActive => activeFtueSequences > 0;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<GameStateManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref screenManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref screenManager);
	}

	/// <summary>
	/// A fresh run on the given conditions (a seed of its own when none is set), opened where it starts.
	/// </summary>
	public void StartRun(RunType runType, string sharecode, StartingConditions startingConditions, bool isFtueRun)
	{
		Log.Info(LogGroups.Gameflow, $"GameStateManager: start {runType} run{(isFtueRun ? " (tutorial)" : "")}");
		startingConditions.SetIsFtueRun(isFtueRun);
		saveManager.StartNewRun(runType, sharecode ?? string.Empty, startingConditions);
		EnterRun();
	}

	/// <summary>
	/// Another run with the clans and settings of the last one, on a new seed.
	/// </summary>
	public void StartNewRun(RunType runType, string sharecode, int? startingDeckIndex, bool isFtueRun = false)
	{
		StartingConditions startingConditions = saveManager.ActiveSaveData?.GetStartingConditions() is StartingConditions previous ? previous.Copy() : default;
		startingConditions.SetSeed(0);
		if (startingDeckIndex.HasValue)
		{
			Log.Info(LogGroups.Gameflow, $"GameStateManager: starting deck {startingDeckIndex.Value}");
		}
		StartRun(runType, sharecode, startingConditions, isFtueRun);
	}

	/// <summary>
	/// Loads the saved run and goes back to where it was left.
	/// </summary>
	public void ContinueRun(RunType runType, string sharecode, Action onLoaded)
	{
		Log.Info(LogGroups.Gameflow, $"GameStateManager: continue {runType} run");
		saveManager.StartLoad(runType, sharecode ?? string.Empty, success =>
		{
			if (success)
			{
				EnterRun();
			}
			else
			{
				Log.Error(LogGroups.Gameflow, $"GameStateManager: the {runType} run could not be loaded");
			}
			onLoaded?.Invoke();
		});
	}

	public void LoopEndlessRun()
	{
		Log.Info(LogGroups.Gameflow, "GameStateManager: endless loop");
		saveManager.LoopEndlessRun();
		EnterRun();
	}

	/// <summary>
	/// The screens of the run close; what the run holds stays saved.
	/// </summary>
	public void LeaveGame()
	{
		Log.Info(LogGroups.Gameflow, "GameStateManager: leave the run");
		screenManager.SetScreenActive(ScreenName.Game, false);
		screenManager.SetScreenActive(ScreenName.Hud, false);
		screenManager.SetScreenActive(ScreenName.Map, false);
	}

	public void EndGame(EndGameReason reason)
	{
		Log.Info(LogGroups.Gameflow, $"GameStateManager: run ends ({reason})");
		saveManager.AnalyticsTrackRunEnd(reason == EndGameReason.Victory, saveManager.IsInBattle());
		saveManager.SetGameSequence(SaveData.GameSequence.GameOver);
		saveManager.CacheDeckState();
		saveManager.TrackRunResults();
		LeaveGame();
		screenManager.ShowScreen(ScreenName.GameOver, screen => (screen as GameOverScreen)?.AddFinishCallback(saveManager.FinishRun));
	}

	/// <summary>
	/// Shows the waiting unlocks of the given kinds, then calls back; at once when there are none.
	/// </summary>
	public void TryShowPendingUnlocks(Action callback, List<MetagameSaveData.UnlockedFeature> features)
	{
		List<MetagameSaveData.UnlockedFeatureData> pending = saveManager.GetAndClearPendingUnlocks(unlock => features.Contains(unlock.feature));
		if (pending.Count == 0)
		{
			callback?.Invoke();
			return;
		}

		List<UnlockScreen.UnlockDisplayData> unlocks = UnlockScreen.GetFeatureUnlockItems(saveManager.GetAllGameData(), pending);
		screenManager.OnScreenCompleted(ScreenName.Unlock, _ => callback?.Invoke());
		screenManager.ShowScreen(ScreenName.Unlock, screen => (screen as UnlockScreen)?.SetUnlockedItems(unlocks));
	}

	/// <summary>
	/// Opens the run where its save says it is: in battle, or on the map.
	/// </summary>
	private void EnterRun()
	{
		screenManager.SetScreenActive(ScreenName.MainMenu, false);
		screenManager.SetScreenActive(ScreenName.ChallengeProgress, false);
		screenManager.ShowScreen(ScreenName.Hud, null);
		if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
		{
			screenManager.ShowScreen(ScreenName.BattleIntro, null);
		}
		else
		{
			screenManager.ShowScreen(ScreenName.Map, null);
		}
	}
}
