/*
 * Lets the player pick a card in hand and adds a copy of it to the hand, with an optional upgrade
 * from the effect's params. TestEffect requires at least one eligible card other than the played
 * one. ApplyEffect opens the hand selection with the same filter, and HandleChooseCard builds the
 * copy from the chosen card. CardFilterFunc returns true for cards to exclude, which is the
 * opposite of a usual predicate. Setup must run first so upgradeData is cached before a card is
 * chosen.
 */
using System.Collections.Generic;
using System.Collections;
using LansaLix;
using UnityEngine;

[SearchWindowPath( "Cards" )]
public sealed class CardEffectDuplicateCardInHand : CardEffectBase
{
	/// <summary>
	/// Null means the copy gets no extra upgrade.
	/// </summary>
	private CardUpgradeData upgradeData;

	public override bool CanPlayAfterBossDead => false;
	public override bool CanApplyInPreviewMode => false;

	public override PropDescriptions CreateEditorInspectorDescriptions() => new() {
		[CardEffectFieldNamesHelper.GetFieldName( CardEffectFieldNames.ParamCardFilter )]      = new( "Card Filter" ),
		[CardEffectFieldNamesHelper.GetFieldName( CardEffectFieldNames.ParamCardUpgradeData )] = new( "Card Upgrade", "Optional upgrade to apply to the new card copy" ),
	};

	public override void Setup( CardEffectState cardEffectState )
	{
		upgradeData = cardEffectState.GetParamCardUpgradeData();
	}

	public override bool TestEffect( CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers )
	{
		CardManager cardManager   = coreGameManagers.GetCardManager();
		RelicManager relicManager = coreGameManagers.GetRelicManager();

		if (cardManager.GetNumCardsInHand() == 0)
			return false;

		var hasValidTarget        = false;
		CardUpgradeMaskData mask  = cardEffectState.GetParamCardFilter();

		foreach (var card in cardManager.GetHand())
		{
			// A true filter result excludes the card. The played card never counts, so a hand
			// holding only the played card fails the test.
			if (CardFilterFunc(card, mask, relicManager) == false && card != cardEffectParams.playedCard)
				hasValidTarget = true;
		}

		return hasValidTarget;
	}

	public override IEnumerator ApplyEffect(
		CardEffectState       cardEffectState,
		CardEffectParams      cardEffectParams,
		ICoreGameManagers     coreGameManagers,
		ISystemManagers       sysManagers
	)
	{
		CardUpgradeMaskData cardFilter = cardEffectState.GetParamCardFilter();
		RelicManager relicManager      = coreGameManagers.GetRelicManager();

		
		// disableIneligibleCards greys out the cards that the filter callback excludes.
		yield return coreGameManagers.GetCardManager()
			.SelectCardFromHand(new HandSelectionUI.Params
			{
				descriptionKey     = "ScreenDeck_Select_CardEffectDuplicate",
				overrideActionKey  = "ScreenDeck_Select_Action",
				filterCallback     = (checkCard) => CardFilterFunc( checkCard, cardFilter, relicManager ),
				cardChosenCallback = (cardState, cardManager) => HandleChooseCard( cardState, cardManager, coreGameManagers ),
				instantApplyDelay  = coreGameManagers.GetAllGameData().GetBalanceData().GetAnimationTimingData().cardDrawAnimationDuration,
				disableIneligibleCards = true,
				selectionHandState = CardUI.CardUIState.HandDuplicateCard
			});
	}

	private IEnumerator HandleChooseCard( CardState chosenCard, CardManager cardManager, ICoreGameManagers coreGameManagers )
	{
		using UsingGenericPoolObject<List<CardUpgradeData>> _ = GenericPools.GetList( out List<CardUpgradeData> upgradeDatas );

		if (upgradeData != null)
			upgradeDatas.Add( upgradeData );

		// The chosen card is passed as copyModifiersFromCard alongside the optional upgrade.
		var addingInfo      = new CardManager.AddCardUpgradingInfo
		{
			upgradeDatas        = upgradeDatas,
			copyModifiersFromCard = chosenCard
		};
		string chosenCardID = chosenCard.GetCardDataID();
		// Card data is looked up again by the chosen card's ID, not taken from the chosen state
		// itself.
		CardData cardData   = coreGameManagers.GetAllGameData().FindCardData( chosenCardID );
		CardState newCard   = cardManager.AddCard( cardData, CardPile.HandPile, 1, 1, false, false, addingInfo );
		// AddCard can return null, in which case the text refresh is skipped but the hand is still
		// refreshed.
		if (newCard != null)
		{
			newCard.UpdateDamageText();
			newCard.UpdateCardBodyText();
		}

		cardManager.RefreshHandCards( true, false );
		yield break;
	}

	private bool CardFilterFunc( CardState checkCard, CardUpgradeMaskData mask, RelicManager relicManager )
	{
		if (mask != null)
		{
			// With a mask, a card is excluded when it fails the mask, is a champion card or cannot
			// be copied.
			return mask.FilterCard( checkCard, relicManager ) == false || checkCard.IsChampionCard() || checkCard.CanBeCopied() == false;
		}

		// Without a mask, only champion cards and cards that cannot be copied are excluded.
		return checkCard.IsChampionCard() || checkCard.CanBeCopied() == false;
	}
}
