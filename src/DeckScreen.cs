using System;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the player's deck, one clickable CardUI per card, named after the card. When a reward or
/// an effect waits for a choice, clicking a card hands it to the waiting delegates and closes the
/// screen; cancelling hands them null.
/// </summary>
public class DeckScreen : UIScreen
{
	public enum Mode
	{
		Default,
		SpellMergeSelection,
	}

	public class AdditionalUpgrade
	{
		public CardUpgradeData upgradeData;
	}

	public class CardInfo
	{
		public CardState cardState;
	}

	public class Params
	{
		public Mode mode;
		public bool showCancel;
		public GrantableRewardData.Source rewardSource;
		public CardUpgradeMaskData cardUpgradeMaskData;
		public int totalUses;
		public RewardState sourceRewardState;
		public CardState forceExcludeCard;
		/// <summary>
		/// True for a card to leave out.
		/// </summary>
		public Func<CardState, bool> filterFunc;
		public int numDeckScreensNeededAfterThis;
		public string titleKey;
		public string overrideInstructionContent;
	}

	[SerializeField]
	private TextMeshProUGUI titleLabel;

	[SerializeField]
	private TextMeshProUGUI instructionLabel;

	[SerializeField]
	private GameUISelectableButton cancelButton;

	[SerializeField]
	private Transform cardList;

	[SerializeField]
	private CardUI cardUIPrefab;

	private readonly List<CardUI> cardUIs = new List<CardUI>();
	private readonly List<Action<CardState>> cardChosenDelegates = new List<Action<CardState>>();
	private Params setupParams;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Deck;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Visible;
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);
		if (active)
		{
			ShowCards();
		}
		else
		{
			setupParams = null;
			cardChosenDelegates.Clear();
		}
	}

	public void Setup(Params newParams)
	{
		setupParams = newParams;
		titleLabel.SetLocKey(newParams.titleKey);
		instructionLabel.SetTextSafe(newParams.overrideInstructionContent);
		cancelButton.gameObject.SetActive(newParams.showCancel);
		ShowCards();
	}

	/// <summary>
	/// Called with the card the player chooses, or null when the screen is cancelled.
	/// </summary>
	public void AddDeckScreenCardStateChosenDelegate(Action<CardState> cardChosen)
	{
		cardChosenDelegates.Add(cardChosen);
	}

	/// <summary>
	/// The deck's cards, less those the setup leaves out: the excluded card, those the filter
	/// rejects and those the upgrade mask does not accept.
	/// </summary>
	private void ShowCards()
	{
		foreach (CardUI cardUI in cardUIs)
		{
			Destroy(cardUI.gameObject);
		}
		cardUIs.Clear();
		if (allGameManagers == null)
		{
			return;
		}
		SaveManager saveManager = allGameManagers.GetSaveManager();
		RelicManager relicManager = allGameManagers.GetRelicManager();
		foreach (CardState cardState in saveManager.GetDeckState())
		{
			if (setupParams != null && (cardState == setupParams.forceExcludeCard
				|| (setupParams.filterFunc != null && setupParams.filterFunc(cardState))
				|| (setupParams.cardUpgradeMaskData != null && !setupParams.cardUpgradeMaskData.FilterCard(cardState, relicManager))))
			{
				continue;
			}
			CardUI cardUI = Instantiate(cardUIPrefab, cardList);
			cardUI.gameObject.SetActive(true);
			cardUI.Set(new CardUI.StateParams
			{
				uiState = CardUI.CardUIState.Hand,
				cardState = cardState,
				cardStats = allGameManagers.GetCardStatistics(),
				monsterManager = allGameManagers.GetMonsterManager(),
				heroManager = allGameManagers.GetHeroManager(),
				relicManager = relicManager,
				saveManager = saveManager,
			}, cardUIs.Count);
			cardUIs.Add(cardUI);
		}
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return cardUIs.Count > 0 ? cardUIs[0].SelectableUI : cancelButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (cancelButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) || InputHelper.IsCloseInput(triggeredMappingID))
		{
			Choose(null);
			return true;
		}
		if (triggeredUI == null || !InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			return false;
		}
		CardUI chosen = triggeredUI.GetUISubComponent<CardUI>();
		if (chosen == null || !cardUIs.Contains(chosen))
		{
			return false;
		}
		if (cardChosenDelegates.Count > 0)
		{
			Choose(chosen.GetCardState());
		}
		return true;
	}

	private void Choose(CardState cardState)
	{
		foreach (Action<CardState> cardChosen in new List<Action<CardState>>(cardChosenDelegates))
		{
			cardChosen(cardState);
		}
		Close();
	}
}
