using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

/// <summary>
/// The battle screen. The player picks a card in hand, then (for a card that aims at a unit) the
/// unit; other cards are played into the selected room at once. The end-turn button ends the
/// player's turn, and the room buttons move the selected room. Opening it starts the battle; a won
/// battle is recorded, its rewards are given one after the other, and the map opens again.
/// </summary>
public class GameScreen : UIScreen, IProvider
{
	[SerializeField]
	private GameUISelectableButton endTurnButton;

	[SerializeField]
	private TextMeshProUGUI messageLabel;

	[SerializeField]
	private Transform drawPileLocation;

	[SerializeField]
	private Transform discardPileLocation;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Game;
	}

	protected override void Start()
	{
		base.Start();
		DepInjector.AddProvider(this);
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Visible;
	}

	/// <summary>
	/// Opening the battle screen closes the intro and starts the battle of the current distance, with
	/// the deck shuffled into the draw pile, unless one is running.
	/// </summary>
	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);
		CombatManager combatManager = allGameManagers?.GetCombatManager();
		if (combatManager == null)
		{
			return;
		}
		combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhase);
		if (!active)
		{
			return;
		}
		combatManager.combatPhaseSignal.AddListener(HandleCombatPhase);
		screenManager.SetScreenActive(ScreenName.BattleIntro, false);
		ScenarioData scenario = allGameManagers.GetSaveManager().GetCurrentScenarioData();
		if (scenario != null && !combatManager.GetIsRunningCombat())
		{
			allGameManagers.GetCardManager().ClearCards();
			allGameManagers.GetCardManager().SetupCards();
			combatManager.StartCombat(scenario);
		}
	}

	/// <summary>
	/// A battle that ends with the pyre standing is won; either way it is recorded. A lost one ends
	/// the run once the pyre's destruction has played (CombatManager.StopCombat).
	/// </summary>
	private void HandleCombatPhase(CombatManager.Phase phase)
	{
		SaveManager saveManager = allGameManagers.GetSaveManager();
		if (phase != CombatManager.Phase.EndOfCombat || saveManager.GetGameSequence() != SaveData.GameSequence.InBattle)
		{
			return;
		}
		allGameManagers.GetCombatManager().combatPhaseSignal.RemoveListener(HandleCombatPhase);
		bool won = saveManager.GetTowerHP() > 0;
		Log.Info(LogGroups.Gameflow, $"GameScreen: battle at distance {saveManager.GetCurrentDistance()} {(won ? "won" : "lost")}");
		saveManager.RecordBattleResult(won);
		if (!won)
		{
			return;
		}
		allGameManagers.GetCardManager().OnScenarioCompleteReset();
		saveManager.SetGameSequence(SaveData.GameSequence.BattleRewards);
		Close();
		screenManager.StartCoroutine(GrantBattleRewardsThenShowMap(saveManager));
	}

	/// <summary>
	/// Each reward may open its own screen; the next waits until the player is done with it; a trial
	/// taken on adds its reward. After the last boss's rewards the run ends in victory, unless the
	/// true final boss is still to be faced (SaveManager.GetVictorySectionState).
	/// </summary>
	private IEnumerator GrantBattleRewardsThenShowMap(SaveManager saveManager)
	{
		int distance = saveManager.GetCurrentDistance();
		List<GrantableRewardData> rewards = saveManager.GetRunData().GetDistanceData(distance)?.GetBattleRewards(saveManager, saveManager.IsEndlessRun, saveManager.GetSubClass() != null);
		if (saveManager.GetTrialReward(rewards) is GrantableRewardData trialReward)
		{
			rewards ??= new List<GrantableRewardData>();
			rewards.Add(trialReward);
		}
		if (rewards != null)
		{
			for (int i = 0; i < rewards.Count; i++)
			{
				bool interactionComplete = false;
				rewards[i].SetSaveManager(saveManager);
				rewards[i].GrantReward(new GrantableRewardData.GrantParams
				{
					coreGameManagers = allGameManagers.GetCoreManagers(),
					systemManagers = allGameManagers.GetSystemManagers(),
					source = GrantableRewardData.Source.Battle,
					correspondingReward = new RewardState(rewards[i], new RewardState.Location(distance, saveManager.GetRunState().GetChosenBranchAtDistance(distance), i)),
					interactionCompleteCallback = () => interactionComplete = true,
				});
				if (rewards[i].interactionType != GrantableRewardData.InteractionType.Instant)
				{
					yield return new WaitUntil(() => interactionComplete);
				}
			}
		}
		if (distance >= saveManager.GetRunLengthWithoutTrueFinalBoss() - 1)
		{
			saveManager.AdvanceToNextDistance();
			if (saveManager.GetVictorySectionState() == VictorySectionState.Victory)
			{
				allGameManagers.GetGameStateManager().EndGame(GameStateManager.EndGameReason.Victory);
				yield break;
			}
		}
		screenManager.ShowScreen(ScreenName.Map, null);
	}

	public Vector3 GetDrawPileLocation(bool worldSpace)
	{
		return drawPileLocation.position;
	}

	public Vector3 GetDiscardPileLocation(bool worldSpace)
	{
		return discardPileLocation.position;
	}

	/// <summary>
	/// The fade over the bottom of the screen at the end of a battle; nothing is drawn here.
	/// </summary>
	public void FadeOutBottomScreenFader()
	{
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return endTurnButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		CombatManager combatManager = allGameManagers.GetCombatManager();
		HandUI handUI = allGameManagers.GetHandUI();
		CardSelectionBehaviour selection = handUI.GetSelectionBehaviour();
		if (endTurnButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			selection.UnFocusCard();
			combatManager.EndMonsterTurn(null);
			return true;
		}
		if (allGameManagers.GetRoomManager().GetRoomUI().ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (InputHelper.IsCloseInput(triggeredMappingID))
		{
			selection.UnFocusCard();
			return true;
		}
		if (triggeredUI is CharacterStatUISelectable stat && (triggeredMappingID == InputManager.Controls.PointerEnter || triggeredMappingID == InputManager.Controls.PointerExit))
		{
			stat.SetHovered(triggeredMappingID == InputManager.Controls.PointerEnter);
			return true;
		}
		if (triggeredUI == null || !InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			return false;
		}

		CardUI cardUI = triggeredUI.GetUISubComponent<CardUI>();
		if (cardUI != null && handUI.GetCardUIList().Contains(cardUI))
		{
			if (handUI.IsSelectingFromHand())
			{
				handUI.ChooseHandSelectionCard(cardUI);
				return true;
			}
			selection.FocusCard(cardUI);
			if (!selection.FocusedCardNeedsTarget())
			{
				Play(selection, null);
			}
			return true;
		}

		CharacterUI characterUI = triggeredUI.GetUISubComponent<CharacterUI>();
		if (characterUI != null && triggeredUI.IsGameUIComponent(characterUI.GetAbilityButton()))
		{
			if (!selection.TryFocusAbility(characterUI.GetCharacterState(), allGameManagers.GetCardManager(), out CommonSelectionBehavior.SelectionError selectionError))
			{
				messageLabel.SetTextSafe(selectionError.ToString());
			}
			return true;
		}
		if (characterUI != null && selection.FocusedCardNeedsTarget())
		{
			// A unit aimed at selects its room, where the card is played.
			allGameManagers.GetRoomManager().SetSelectedRoom(characterUI.GetCharacterState().GetCurrentRoomIndex());
			Play(selection, characterUI.GetCharacterState().GetSpawnPoint());
			return true;
		}
		return false;
	}

	private void Play(CardSelectionBehaviour selection, SpawnPoint dropLocation)
	{
		if (!selection.TryPlayFocusedCard(allGameManagers.GetCardManager(), allGameManagers.GetRoomManager().GetSelectedRoom(), dropLocation, out CommonSelectionBehavior.SelectionError selectionError))
		{
			Log.Info(LogGroups.UI, $"GameScreen: the card can't be played: {selectionError}");
			messageLabel.SetTextSafe(selectionError.ToString());
			selection.UnFocusCard();
		}
		else
		{
			messageLabel.SetTextSafe(string.Empty);
		}
	}
}
