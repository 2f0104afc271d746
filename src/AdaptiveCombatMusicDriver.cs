/*
 * Switches the battle music between mixer snapshots according to the board. StartBattle plays the
 * track, sets the calm snapshot and subscribes to board updates. Each update checks whether
 * Heroes-team characters stand in the pyre room, and when that answer changes it moves to the
 * danger or calm snapshot, but only while combat is active. SetCombatActive swaps to the idle
 * snapshot when combat pauses. FinishBattle calls ClearMemory, which unsubscribes and resets the
 * flags, and then plays the won or lost stinger.
 */
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// Drives the battle music from the state of the board: the danger rises while enemies stand in
/// the pyre room, and the music answers the end of the fight.
/// </summary>
public sealed class AdaptiveCombatMusicDriver
{
	private const string CalmSnapshot = "Combat";
	private const string DangerSnapshot = "CombatDanger";
	private const string IdleSnapshot = "CombatIdle";

	private readonly RoomManager roomManager;
	private readonly SaveManager saveManager;
	/// <summary>
	/// Guards the subscription so that repeated StartBattle calls add OnBoardUpdated only once.
	/// ClearMemory sets it back to false after removing the listener.
	/// </summary>
	private bool listening;
	private bool inDanger;
	private bool combatActive;

	public AdaptiveCombatMusicDriver(RoomManager roomManager, StatusEffectManager statusEffectManager, SaveManager saveManager)
	{
		this.roomManager = roomManager;
		this.saveManager = saveManager;
	}

	private static SoundManager GetSoundManager()
	{
		return AllGameManagers.Instance != null ? AllGameManagers.Instance.GetSoundManager() : null;
	}

	public void StartBattle(string trackNameData)
	{
		inDanger = false;
		combatActive = true;
		GetSoundManager()?.PlayBattleMusic(0f, trackNameData);
		GetSoundManager()?.TransitionToSnapshot(CalmSnapshot);
		if (!listening)
		{
			CoreSignals.AdaptiveMusicBoardUpdated.AddListener(OnBoardUpdated);
			listening = true;
		}
	}

	public void SetCombatActive(bool active)
	{
		if (combatActive == active)
		{
			return;
		}
		combatActive = active;
		// Going active picks danger or calm from the last board state: inDanger true gives
		// CombatDanger, false gives Combat. Going inactive always gives CombatIdle.
		GetSoundManager()?.TransitionToSnapshot(active ? (inDanger ? DangerSnapshot : CalmSnapshot) : IdleSnapshot);
	}

	private void OnBoardUpdated()
	{
		// Board updates during a preview are ignored, so previewing a move does not swing the
		// music.
		if (saveManager != null && saveManager.PreviewMode)
		{
			return;
		}

		bool danger = roomManager?.GetPyreRoom()?.HasCharacters(Team.Type.Heroes) ?? false;
		if (danger != inDanger)
		{
			inDanger = danger;
			Log.Info(LogGroups.Audio, $"AdaptiveCombatMusicDriver: {(danger ? "danger" : "calm")}");
			if (combatActive)
			{
				GetSoundManager()?.TransitionToSnapshot(danger ? DangerSnapshot : CalmSnapshot);
			}
		}
	}

	public void FinalKill()
	{
		SoundManager.PlayMusicStingerSignal.Dispatch("Music_FinalKill");
	}

	public void FinishBattle(bool combatWon, RunType runType)
	{
		ClearMemory();
		SoundManager.StopMusicSignal.Dispatch(0.25f);
		SoundManager.PlayMusicStingerSignal.Dispatch(combatWon ? "Music_BattleWon" : "Music_BattleLost");
	}

	/// <summary>
	/// Forgets the battle and stops listening to the board.
	/// </summary>
	public void ClearMemory()
	{
		if (listening)
		{
			CoreSignals.AdaptiveMusicBoardUpdated.RemoveListener(OnBoardUpdated);
			listening = false;
		}
		inDanger = false;
		combatActive = false;
	}
}
