/*
 * Each Try...Coroutine works out a condition from the managers it is given or reaches through
 * AllGameManagers, then hands it to ShowOnce. ShowOnce shows a top-anchored dialog only when the
 * message is unseen, the save is not in preview mode and no blocking screen is up. The message is
 * marked seen before its dialog opens. ConfirmEndMonsterTurn is the one path that is not a
 * coroutine: it runs onConfirm directly unless a champion is in hand and its warning has not been
 * seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The battle's first-time tutorials: each shows its message once, when its situation first
/// comes up and no other screen holds the player's attention.
/// </summary>
public sealed class CombatFtue
{
	/// <summary>
	/// Set by Initialize and cleared by OnDestroy; ShouldShow fetches it again when it is null, so
	/// a call made before Initialize still finds the managers.
	/// </summary>
	private AllGameManagers allGameManagers;

	/// <summary>
	/// Both properties return null while allGameManagers is unset, and ShouldShow checks both
	/// before any dialog is shown.
	/// </summary>
	private SaveManager SaveManager => allGameManagers != null ? allGameManagers.GetSaveManager() : null;
	private ScreenManager ScreenManager => allGameManagers != null ? allGameManagers.GetScreenManager() : null;

	public void Initialize()
	{
		allGameManagers = AllGameManagers.Instance;
	}

	public void OnDestroy()
	{
		allGameManagers = null;
	}

	private bool ShouldShow(OneTimeMessage message)
	{
		if (allGameManagers == null)
		{
			allGameManagers = AllGameManagers.Instance;
		}
		SaveManager saveManager = SaveManager;
		// Preview mode blocks every message, and a message already marked complete is not shown
		// again by this class.
		return saveManager != null && ScreenManager != null && !saveManager.PreviewMode && !saveManager.HasSeenOneTimeMessage(message);
	}

	private IEnumerator ShowOnce(OneTimeMessage message, bool situation = true)
	{
		// The situation is tested before ShouldShow, so a false condition neither waits nor marks
		// the message.
		if (!situation || !ShouldShow(message))
		{
			yield break;
		}

		ScreenManager screenManager = ScreenManager;
		// Kept in a local so the wait keeps polling the same manager. This wait has no timeout; it
		// lasts as long as a blocking screen stays active.
		yield return new WaitUntil(() => !screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue());

		Log.Info(LogGroups.Gameflow, $"CombatFtue: {message}");
		using GameStateManager.FtueSequenceActive ftueSequence = new GameStateManager.FtueSequenceActive().SetActive();
		// Marked before the dialog opens, so the message counts as seen even if the dialog never
		// finishes.
		SaveManager.MarkOneTimeMessageComplete(message);
		yield return screenManager.WaitForDialog(new Dialog.Data
		{
			content = OneTimeMessageUtil.GetLocalizedText(message),
			anchor = Dialog.Anchor.Top,
			showOverlay = false,
			overlayBlocksInteraction = false,
			sfxCueToPlayOnOpen = SfxCue.FTUE_DialogOpen.ToString(),
		});
	}

	private bool HandHas(CardType cardType)
	{
		// The hand is read only once the main-scene managers are initialized; before that, every
		// card-type check reports false.
		CardManager cardManager = allGameManagers != null && allGameManagers.AreMainSceneOnlyManagersInitialized() ? allGameManagers.GetCardManager() : null;
		return cardManager != null && cardManager.GetHand().Exists(card => card.GetCardType() == cardType);
	}

	private static bool AnyCharacter(ICharacterManager characterManager, Predicate<CharacterState> match)
	{
		// A null manager ends the loop at once, so the result is false.
		for (int i = 0; characterManager != null && i < characterManager.GetNumCharacters(); ++i)
		{
			if (match(characterManager.GetCharacter(i)))
			{
				return true;
			}
		}
		return false;
	}

	public IEnumerator TryPyreIntroCoroutine(RoomManager roomManager)
	{
		yield return ShowOnce(OneTimeMessage.PyreIntro, roomManager != null && roomManager.GetPyreRoom() != null);
	}

	public IEnumerator TryShowTriggerUnitIntroCoroutine(HeroManager heroManager, RoomManager roomManager)
	{
		yield return ShowOnce(OneTimeMessage.TriggerUnit, AnyCharacter(heroManager, hero => hero.HasAnyVisibleTriggers()));
	}

	public IEnumerator TryDeploymentTutorialCoroutine()
	{
		yield return ShowOnce(OneTimeMessage.DeploymentPhase);
	}

	public IEnumerator TryMonsterIntroCoroutine(HandUI handUI)
	{
		yield return ShowOnce(OneTimeMessage.FirstMonsterPlayed, HandHas(CardType.Monster));
	}

	public IEnumerator TryEquipmentCardCoroutine(HandUI handUI)
	{
		yield return ShowOnce(OneTimeMessage.EquipmentCard, HandHas(CardType.Equipment));
	}

	public IEnumerator TryRoomCardCoroutine(HandUI handUI)
	{
		yield return ShowOnce(OneTimeMessage.TrainRoomCard, HandHas(CardType.TrainRoomAttachment));
	}

	public IEnumerator TryMoonPhaseCoroutine()
	{
		PlayerManager playerManager = allGameManagers != null ? allGameManagers.GetCoreManagers().GetPlayerManager() : null;
		yield return ShowOnce(OneTimeMessage.MoonPhase, playerManager != null && playerManager.GetHasMoonPhaseCardEffect());
	}

	public IEnumerator TryUndoCoroutine()
	{
		yield return ShowOnce(OneTimeMessage.Undo);
	}

	public IEnumerator TryShowBattlePreviewIntroCoroutine(MonsterManager monsterManager, RoomManager roomManager, ScreenManager screenManager)
	{
		// Needs the monster manager to hold at least one character, the same test
		// TryCapacityIntroCoroutine uses.
		yield return ShowOnce(OneTimeMessage.BattlePreviewIntro, monsterManager != null && monsterManager.GetNumCharacters() > 0);
	}

	public IEnumerator TryUnitAbilitiesCoroutine(MonsterManager monsterManager, RoomManager roomManager, CombatManager cm)
	{
		yield return ShowOnce(OneTimeMessage.UnitAbilities, AnyCharacter(monsterManager, monster => monster.HasUnitAbility()));
	}

	public IEnumerator TryShowFullRoomCoroutine(RoomManager roomManager)
	{
		bool anyRoomFull = false;
		// Every upgradable room is checked by index, and one room at its monster spawn-point limit
		// is enough. For example, three rooms with only room 1 full give true.
		for (int i = 0; roomManager != null && i < roomManager.GetNumUpgradableRooms(); ++i)
		{
			anyRoomFull |= roomManager.GetRoom(i).IsAtMaxSpawnPointsInUse(Team.Type.Monsters);
		}
		yield return ShowOnce(OneTimeMessage.FullRoomSituation, anyRoomFull);
	}

	public IEnumerator TryCardDownCoroutine(HandUI handUI, CombatManager cm)
	{
		// Either a spell or a monster card in hand is enough.
		yield return ShowOnce(OneTimeMessage.CardDown, HandHas(CardType.Spell) || HandHas(CardType.Monster));
	}

	public IEnumerator TryRelentlessIntroCoroutine(HeroManager heroManager)
	{
		CharacterState boss = heroManager != null ? heroManager.GetOuterTrainBossCharacter() : null;
		// The boss must be alive and standing in a room that reports holding the outer train boss.
		yield return ShowOnce(OneTimeMessage.RelentlessIntro, boss != null && boss.IsAlive && boss.GetCurrentRoom() != null && boss.GetCurrentRoom().HasOuterTrainBoss());
	}

	public IEnumerator TrySpeedUpCombatIntroCoroutine()
	{
		yield return ShowOnce(OneTimeMessage.SpeedUpCombat);
	}

	public IEnumerator TryExhaustIntroCoroutine()
	{
		yield return ShowOnce(OneTimeMessage.ExhaustIntro);
	}

	public IEnumerator TryCapacityIntroCoroutine(MonsterManager monsterManager, RoomManager roomManager)
	{
		yield return ShowOnce(OneTimeMessage.Capacity, monsterManager != null && monsterManager.GetNumCharacters() > 0);
	}

	/// <summary>
	/// Ending the turn with the champion still in hand asks the player first, until they have been
	/// told once.
	/// </summary>
	public void ConfirmEndMonsterTurn(Action onConfirm, Action onCancel)
	{
		bool championInHand = false;
		if (allGameManagers != null && allGameManagers.AreMainSceneOnlyManagersInitialized())
		{
			championInHand = allGameManagers.GetCardManager().GetHand().Exists(card => card.IsChampionCard());
		}

		// With no champion in hand, or with the warning already seen, the turn ends at once
		// without a dialog.
		if (!championInHand || !ShouldShow(OneTimeMessage.EndTurnWithoutPlayingChampion))
		{
			onConfirm?.Invoke();
			return;
		}

		// Marked before the dialog so the question is asked only once; the two buttons route the
		// answer to onConfirm or onCancel.
		SaveManager.MarkOneTimeMessageComplete(OneTimeMessage.EndTurnWithoutPlayingChampion);
		// Started on the ScreenManager because this class is not a MonoBehaviour, and this method
		// returns before the player answers.
		ScreenManager.StartCoroutine(ScreenManager.WaitForDialog(new Dialog.Data
		{
			content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.EndTurnWithoutPlayingChampion),
			button1Text = "Dialog_Confirm".Localize(),
			button2Text = "Dialog_Cancel".Localize(),
			callback1 = () => onConfirm?.Invoke(),
			callback2 = () => onCancel?.Invoke(),
			anchor = Dialog.Anchor.Top,
		}));
	}
}
