/*
 * GrantReward rolls the offered cards first, then opens the draft screen and waits for its
 * callback. That callback claims the reward on both paths, adds the pick to the deck through the
 * save manager, and tells each bonus-card relic effect which card was chosen. It then confirms
 * with a GrantResult whose IDs are null on a skip. Rolling marks every offered card as discovered
 * in the metagame save, including cards the player does not pick.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// A reward that offers a few cards from a pool and adds the one the player picks to the deck;
/// skipping uses the reward up too. Each offered card's rarity comes from the run's rarity bucket of
/// the main class (or the subclass), unless a relic overrides it; relics may also upgrade the offered
/// cards or pair them with a bonus card.
/// </summary>
public sealed class CardDraftRewardData : GrantableRewardData
{
	[SerializeField]
	private CardPool draftPool;

	/// <summary>
	/// An upper bound only: a pool with fewer cards offers fewer.
	/// </summary>
	[SerializeField]
	private int numCardsOffered = 3;

	/// <summary>
	/// Chooses which of the run's two rarity buckets RollCards pops from.
	/// </summary>
	[SerializeField]
	private bool useSubclassRarityBucket;

	public override InteractionType interactionType => InteractionType.Draft;

	public override RewardType DraftCostType => RewardType.Card;

	public override void GrantReward(GrantParams grantParams)
	{
		SaveManager grantSaveManager = grantParams.coreGameManagers.GetSaveManager();
		RelicManager relicManager = AllGameManagers.Instance.GetRelicManager();
		// Rolled before the screen opens, so the rarity pops and discovery marks happen before the
		// player sees any choice.
		List<CardState> offered = RollCards(grantSaveManager, relicManager);
		DoUIScreenConfirmationFlow(ScreenName.Draft, grantParams, (IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation) =>
		{
			CardDraftScreen draftScreen = screen as CardDraftScreen;
			draftScreen.Setup(offered, _rewardTitleKey.Localize(), chosen =>
			{
				// Runs before the skip check, so the reward is claimed whether or not a card was
				// picked.
				grantParams.correspondingReward?.ClaimReward();
				if (chosen == null)
				{
					Log.Info(LogGroups.Gameplay, $"Skipped card draft {name}");
					screenSetupConfirmation(new GrantResult(null, null, DraftCostType.ToString()));
					return;
				}
				// The deck receives the CardData looked up by ID together with the chosen state's
				// modifiers, so changes made to the offered CardState carry over through those
				// modifiers.
				CardData cardData = grantSaveManager.GetAllGameData().FindCardData(chosen.GetCardDataID());
				grantSaveManager.AddCardToDeck(cardData, chosen.GetCardStateModifiers(), false);
				CardDrawnRelicEffectParams relicParams = new CardDrawnRelicEffectParams(new RelicEffectParams { relicManager = relicManager, saveManager = grantSaveManager }) { cardState = chosen };
				foreach (IAddBonusCardToCardDrafts effect in relicManager.GetRelicEffects(new List<IAddBonusCardToCardDrafts>()))
				{
					effect.OnDraftCardChosen(relicParams, AllGameManagers.Instance.GetCardManager());
				}
				Log.Info(LogGroups.Gameplay, $"Drafted {cardData.name} from {name}");
				// Both the ID and the asset key come from the CardData, not from the CardState.
				screenSetupConfirmation(new GrantResult(cardData.GetID(), cardData.GetAssetKey(), DraftCostType.ToString()));
			});
		}, RewardGrantedCallbackTiming.OnItemChosen);
	}

	/// <summary>
	/// Draws numCardsOffered different cards; a rarity the pool has no card of left falls back to any
	/// card not yet offered.
	/// </summary>
	private List<CardState> RollCards(SaveManager grantSaveManager, RelicManager relicManager)
	{
		RunState runState = grantSaveManager.GetRunState();
		CardDraftRarityBucket bucket = useSubclassRarityBucket ? runState.GetSubclassCardRarityBucket() : runState.GetMainClassCardRarityBucket();
		IOverrideDraftRarityRelicEffect rarityOverride = relicManager.GetRelicEffect<IOverrideDraftRarityRelicEffect>();
		// A working copy: each card is removed once offered, so no card repeats within one draft.
		List<CardData> remaining = draftPool.GetAllChoices(new List<CardData>());
		List<CardState> offered = new List<CardState>();
		// Stops at numCardsOffered or when the pool runs out.
		while (offered.Count < numCardsOffered && remaining.Count > 0)
		{
			// An active relic override replaces the bucket entirely, so the bucket is not popped
			// at all. Without one, three offered cards pop three rarities.
			CollectableRarity rarity = rarityOverride != null ? rarityOverride.GetRarityOverride() : bucket.Pop();
			List<CardData> candidates = remaining.FindAll(card => card.GetRarity() == rarity);
			if (candidates.Count == 0)
			{
				// Example: the bucket gives Rare but no rare card remains, so the candidates
				// become every remaining card and the pick can be of any rarity.
				candidates = remaining;
			}
			CardData cardData = candidates[RandomManager.Range(0, candidates.Count, RngId.Rewards)];
			remaining.Remove(cardData);
			grantSaveManager.GetMetagameSave().MarkCardDiscovered(cardData);
			offered.Add(new CardState(cardData, grantSaveManager));
		}
		// Runs once, on the finished list.
		ApplyRelicModifications(offered, grantSaveManager, relicManager);
		return offered;
	}

	private static void ApplyRelicModifications(List<CardState> offered, SaveManager grantSaveManager, RelicManager relicManager)
	{
		// Needed because CardsFor indexes into offered, and an empty list has no element to pick.
		if (offered.Count == 0)
		{
			return;
		}
		RelicEffectParams baseParams = new RelicEffectParams { relicManager = relicManager, saveManager = grantSaveManager };
		// Every upgrade effect runs before any bonus-card effect, so bonus-card effects receive
		// cards that the upgrade effects have already changed.
		foreach (IAddStartingUpgradeToCardDrafts effect in relicManager.GetRelicEffects(new List<IAddStartingUpgradeToCardDrafts>()))
		{
			foreach (CardState card in CardsFor(effect.ApplyToSingleRandomCard, offered))
			{
				effect.UpgradeCard(new CardDrawnRelicEffectParams(baseParams) { cardState = card });
			}
		}
		foreach (IAddBonusCardToCardDrafts effect in relicManager.GetRelicEffects(new List<IAddBonusCardToCardDrafts>()))
		{
			foreach (CardState card in CardsFor(effect.ApplyToSingleRandomCard, offered))
			{
				effect.ApplyRelicDraftModification(new CardDrawnRelicEffectParams(baseParams) { cardState = card });
			}
		}
	}

	private static List<CardState> CardsFor(bool singleRandomCard, List<CardState> offered)
	{
		// Each single-card effect draws its own random index, so two such effects may land on the
		// same card or on different ones.
		return singleRandomCard ? new List<CardState> { offered[RandomManager.Range(0, offered.Count, RngId.Rewards)] } : offered;
	}
}
