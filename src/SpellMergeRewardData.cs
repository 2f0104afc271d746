/*
 * Runs a two-pick card merge offered by a merchant. GrantReward starts a coroutine that opens the
 * deck screen once per pick and stores each pick in cardsChosen. The first pick's card type
 * decides which merge target and which selection filter the second pick uses. Once both cards are
 * picked, a preview of the merged card goes on the reward screen, and only confirming it removes
 * the two cards from the deck and adds the merged card. LoadFromFile and SetIdFromData keep each
 * merge target's card and its saved ID in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Analytics;
using LansaLix.Logging;

/// <summary>
/// A merchant service that merges two spells of the deck into one merged card, which costs their
/// costs together and carries the upgrades of both.
/// </summary>
public sealed class SpellMergeRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
	[Header("SpellMergeRewardData")]
	[SerializeField]
	private CardUpgradeMaskData baseFilterData = null;
	/// <summary>
	/// Exactly two cards are merged; the preview, analytics and cost all read cardsChosen[0] and
	/// [1].
	/// </summary>
	public readonly int numCardsToMerge = 2;

	[Serializable]
	public class MergeCardData
	{
		[SerializeField]
		public CardData cardData = null;
		[HideInInspector]
		[SerializeField]
		public string cardDataId = null;
		[SerializeField]
		public CardUpgradeMaskData selectionMaskFilter = null;
	}
	[SerializeField]
	List<MergeCardData> mergeCardDatas = new List<MergeCardData>();

	/// <summary>
	/// Shared by the picking coroutine, the preview and the merge. It is cleared at the start of
	/// each grant, so a grant reads only its own picks.
	/// </summary>
	List<CardState> cardsChosen = new List<CardState>();

	const string _firstPassInstructionKey = "MergeSpell_FirstInstruction";
	const string _nextPassInstructionKey = "MergeSpell_NextInstruction";

	public override GrantableRewardData.InteractionType interactionType
	{
		get { return GrantableRewardData.InteractionType.Targeted; }
	}

	public override void GrantReward(GrantParams grantParams)
	{
		// The picks run as a coroutine hosted by the save manager, so this returns before any card
		// is chosen.
		grantParams.coreGameManagers.GetSaveManager().StartCoroutine(ShowDeckSelection(grantParams));
	}

	IEnumerator ShowDeckSelection(GrantParams grantParams)
	{
		cardsChosen.Clear();

		// Starts with the base filter; after the first pick it is replaced by a filter chosen from
		// that card.
		CardUpgradeMaskData currentMaskData = baseFilterData;

		for (int i = 0; i < numCardsToMerge; ++i)
		{
			string instructionContent = _firstPassInstructionKey.Localize();

			if (i > 0)
			{
				// On the second pass the instruction names the card picked on the first; for
				// example, pass 1 formats with cardsChosen[0]'s title.
				instructionContent = string.Format(_nextPassInstructionKey.Localize(), cardsChosen[i-1].GetTitle());
			}

			// Both flags are declared inside the loop, so each pass's closures set their own pair,
			// and each pass adds a new handler to the completion callback.
			bool cardChosen = false;
			bool interactionCompleted = false;
			grantParams.interactionCompleteCallback += () =>
			{
				interactionCompleted = true;
			};
			DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation) =>
			{
				var deckScreen = screen as DeckScreen;
				// numDeckScreensNeededAfterThis counts the deck screens still to come: 1 on the
				// first pass and 0 on the second.
				deckScreen.Setup(new DeckScreen.Params()
				{
					mode = DeckScreen.Mode.SpellMergeSelection,
					showCancel = true,
					rewardSource = grantParams.source,
					cardUpgradeMaskData = currentMaskData,
					totalUses = grantParams.correspondingReward.TotalUses,
					sourceRewardState = grantParams.correspondingReward,
					forceExcludeCard = i > 0 ? cardsChosen[0] : null,
					filterFunc = (CardState cardState) =>
					{
						return cardsChosen.FindIndex(chosenCardState => cardState.GetCardDataID() == chosenCardState.GetCardDataID()) != -1;  // prevent from choosing same card twice
					},
					numDeckScreensNeededAfterThis = numCardsToMerge - i - 1,
					titleKey = _rewardTitleKey,
					overrideInstructionContent = instructionContent
				});
				deckScreen.AddDeckScreenCardStateChosenDelegate((CardState returnCardState) =>
				{
					if (returnCardState != null)
					{
						cardsChosen.Add(returnCardState);
						cardChosen = true;
						// Only the first pick sets the filter for the second pick, taken from the
						// merge target that matches the first card's type.
						if (i == 0)
						{
							currentMaskData = GetChosenMergeCardData().selectionMaskFilter;
						}
					}
				});
			}, RewardGrantedCallbackTiming.OnItemChosen);

			// Holds the coroutine until the interaction-complete callback fires, whether or not a
			// card was picked.
			yield return new WaitWhile(() => !interactionCompleted);

			// With no card picked, the loop stops, cardsChosen holds fewer than two cards and the
			// grant ends with the cancel log.
			if (!cardChosen)
			{
				break; // They closed the screen.
			}
		}

		// The merge still needs confirmation on the reward screen; skipping it there leaves both
		// cards in the deck.
		if (cardsChosen.Count == numCardsToMerge)
		{
			grantParams.systemManagers.GetScreenManager().ShowScreen(ScreenName.Reward, (screen) =>
			{
				// The preview card is built from the same modifiers the merge uses, without
				// touching the deck.
				var displayable = new CardDisplayedAsReward(CreateMergedCardStateForPreview(grantParams));
				displayable.CanBeSkipped = true;
				// The confirm button shows the displayed cost so the player sees the price before
				// merging.
				displayable.CollectButtonLabelOverride = string.Format("ScreenReward_GoldForConfirmMergeFormat".Localize(), grantParams.displayedCost);
				displayable.SkipButtonLabelKeyOverride = "Cancel";
				var displayableSpell = new List<IRewardDisplayable>() { displayable };
				(screen as RewardScreen).ShowDisplayableRewards(displayableSpell, GrantableRewardData.Source.Merchant, null, true, (GrantResult) =>
				{
					// Runs only when the player collects the displayed reward. The analytics below
					// read both picks by index, which the count check above guarantees.
					MergeCardsAndUpdateDeck(grantParams);
					Analytics.Track(new AnalyticsEvent.CardsMergedEvent(saveManager.GetCommonAnalyticsRunProperties())
					{
						string1 = cardsChosen[0].GetID(),
						string2 = cardsChosen[1].GetID()
					});
					grantParams.rewardGrantedCallback?.Invoke(new GrantResult());
					grantParams.correspondingReward.ClaimReward();

					// GetCardData resolves the target again from the first pick's type, so the
					// logged key names the merged card.
					Log.Info(LogGroups.Gameplay, $"Granted SpellMergeRewardData reward {GetCardData().GetAssetKey()}");
				});
			});
		}
		else
		{
			Log.Info(LogGroups.Gameplay, $"Cancelled SpellMergeRewardData");
		}
	}

	private CardState CreateMergedCardStateForPreview(GrantParams grantParams)
	{
		IGameRunManagers gameRunManagers = grantParams.coreGameManagers;
		RelicManager relicManager = gameRunManagers.GetRelicManager();
		SaveManager saveManager = gameRunManagers.GetSaveManager();
		AllGameData allGameData = gameRunManagers.GetAllGameData();

		CardStateModifiers newModifiers = GetStartingModifiersForChosenCards(gameRunManagers);

		return CardStateHelper.CreateCardStateFromData(GetCardData(), newModifiers, true, true, relicManager, saveManager, allGameData);
	}

	private void MergeCardsAndUpdateDeck(GrantParams grantParams)
	{
		SaveManager saveManager = grantParams.coreGameManagers.GetSaveManager();

		// The modifiers are built while cardsChosen still names both cards, before the cards are
		// removed from the deck.
		CardStateModifiers newModifiers = GetStartingModifiersForChosenCards(grantParams.coreGameManagers);

		// remove cards from deck
		foreach (CardState cardToMerge in cardsChosen)
		{
			saveManager.RemoveCardFromDeck(cardToMerge);
		}

		// add new card to deck
		saveManager.AddCardToDeck(GetCardData(), newModifiers, true, showRewardAnimation: this.ShowRewardAnimationInEvent);
	}

	/// <summary>
	/// Sums the picks into one modifier set: each card is recorded as a merge source, its cost is
	/// added to the extra cost, and its upgrades are appended. Cards costing 1 and 2 give an extra
	/// cost of 3.
	/// </summary>
	private CardStateModifiers GetStartingModifiersForChosenCards(IGameRunManagers gameRunManagers)
	{
		SaveManager saveManager = gameRunManagers.GetSaveManager();
		CardStatistics cardStatistics = gameRunManagers.GetCardStatistics();
		AllGameData allGameData = gameRunManagers.GetAllGameData();

		CardStateModifiers newModifiers = new CardStateModifiers();

		foreach (CardState cardToMerge in cardsChosen)
		{
			newModifiers.AddSourceMergeCard(cardToMerge, saveManager);
			newModifiers.IncrementAdditionalCost(cardToMerge.GetCost(cardStatistics));
			cardToMerge.GetCardStateModifiers().AppendUpgradesTo(newModifiers, allGameData);
		}
		return newModifiers;
	}

	/// <summary>
	/// The merge target for the type of the first card picked; the first target when none matches.
	/// </summary>
	private MergeCardData GetChosenMergeCardData()
	{
		// Before any pick there is no type to match, so this falls through to the logged error and
		// the first target.
		if (cardsChosen.Count > 0)
		{
			CardType cardType = cardsChosen[0].GetCardType();
			foreach (MergeCardData mergeCardData in mergeCardDatas)
			{
				if (mergeCardData.cardData != null && mergeCardData.cardData.GetCardType() == cardType)
				{
					return mergeCardData;
				}
			}
		}
		Log.Error(LogGroups.Gameplay, $"SpellMergeRewardData.GetChosenMergeCardData: Merge card not found");
		return mergeCardDatas[0];
	}

	/// <summary>
	/// The filter a deck's cards must pass to be offered for the first pick.
	/// </summary>
	public CardUpgradeMaskData CreateInitialFilter(SaveManager saveManager, RelicManager relicManager)
	{
		return baseFilterData;
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		foreach (MergeCardData mergeCardData in mergeCardDatas)
		{
			// Resolves each target's card from its saved ID. It returns false at the first ID not
			// found, leaving later targets unresolved.
			mergeCardData.cardData = allGameData.FindCardData(mergeCardData.cardDataId);
			if (mergeCardData.cardData == null)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The inverse of LoadFromFile: it writes each target's ID from its card, so LoadFromFile can
	/// find that card again.
	/// </summary>
	public void SetIdFromData()
	{
		foreach (MergeCardData mergeCardData in mergeCardDatas)
		{
			mergeCardData.cardDataId = mergeCardData.cardData.GetID();
		}
	}

	/// <summary>
	/// Depends on the first pick's card type, so it names the right merged card only once
	/// cardsChosen holds a card.
	/// </summary>
	private CardData GetCardData()
	{
		return GetChosenMergeCardData().cardData;
	}
}
