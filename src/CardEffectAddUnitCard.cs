/*
 * Adds copies of the card that spawned the acting unit to a configured pile. Setup caches the
 * editor params in private fields, which ApplyEffect and CanPlayAfterBossDead read, so Setup must
 * run before either one is used. ApplyEffect finds the spawner card and looks up its card data by
 * id. It clamps the number of copies and builds one shared upgrading-info object. It then adds the
 * copies one at a time. Copies of an event-cached card are marked as event-cached duplicates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SearchWindowPath("Cards")]
public sealed class CardEffectAddUnitCard : CardEffectBase
{
	public override bool CanPlayAfterBossDead { 
		// Only the variant that skips the add animation may run after the boss is dead.
		get { return paramSkipAddAnimation ? true : false; }
	}

	public override bool CanApplyInPreviewMode
	{
		get { return false; }
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt), new PropDescription("Target Card Pile").WithEnumProvider(typeof(CardPile))},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt), new PropDescription("Num Cards")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool), new PropDescription("Permanent")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool2), new PropDescription("Skip Card Add Animation").WithTooltip("In some situations, playing the card added visuals should not happen")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData), new PropDescription("Optional Temp Upgrade")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.CopyModifiersFromSource), new PropDescription("Copy Modifiers From Source")}
		};
	}

	public override void Setup(CardEffectState cardEffectState)
	{
		paramTargetPile = (CardPile)(cardEffectState.GetParamInt());
		paramDesiredNumCopies = cardEffectState.GetAdditionalParamInt();
		paramIsPermanent = cardEffectState.GetParamBool();
		paramSkipAddAnimation = cardEffectState.GetParamBool2();
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		var cardDataManager = coreGameManagers.GetCardManager();
		CharacterState sourceCharacter = cardEffectParams.selfTarget;
		// Without a unit or a spawner card there is no card to copy, so nothing happens.
		if (sourceCharacter == null || sourceCharacter.GetSpawnerCard() == null)
		{
			yield break;
		}
		CardState sourceCardState = sourceCharacter.GetSpawnerCard();
		var isEventCached = sourceCardState.IsEventCachedCard;
		CardData cardData = coreGameManagers.GetAllGameData().FindCardData(sourceCardState.GetCardDataID());
		// If no card data matches the spawner card's id, nothing is added.
		if (cardData == null)
		{
			yield break;
		}
		// At least one copy is made, so a setting of 0 or below still adds one card.
		int numCopiesOfData = Mathf.Max(1, paramDesiredNumCopies);
		if (paramTargetPile == CardPile.HandPile)
		{
			// Example: a maximum hand size of 10 with 8 cards in hand leaves 2 slots, so a request
			// for 3 becomes 2. With no free slot the requested count is left unchanged.
			int currentAvailableHandSize = cardDataManager.GetMaxHandSize() - cardDataManager.GetNumCardsInHand();
			if (currentAvailableHandSize > 0)
			{
				numCopiesOfData = Mathf.Min(numCopiesOfData, currentAvailableHandSize);
			}
		}
		CardManager.AddCardUpgradingInfo upgradingCardInfo = new CardManager.AddCardUpgradingInfo();
		upgradingCardInfo.upgradingCardSource = sourceCardState;
		// Modifiers are copied from the spawner card. The ignore-temp flag only matters when
		// copying is enabled.
		if (cardEffectState.GetCopyModifiersFromSource())
		{
			upgradingCardInfo.copyModifiersFromCard = sourceCardState;
			upgradingCardInfo.ignoreTempUpgrades = cardEffectState.GetIgnoreTempModifiersFromSource();
		}
		// An optional upgrade is always added as temporary, whatever the Permanent flag says. That
		// flag goes only to AddCard.
		if (cardEffectState.GetParamCardUpgradeData() != null)
		{
			upgradingCardInfo.tempCardUpgrade = true;
			upgradingCardInfo.upgradeDatas.Add(cardEffectState.GetParamCardUpgradeData());
		}
		for (int i = 0; i < numCopiesOfData; i++)
		{
			// Each call adds one card, and the same upgrading-info object is reused for every
			// copy.
			var newCard = coreGameManagers.GetCardManager().AddCard(cardData, paramTargetPile, 1, 1, false,
				paramIsPermanent, upgradingCardInfo, !paramSkipAddAnimation);
			// The flag is set only when a card was actually created and the source card is
			// event-cached.
			if(newCard!=null & isEventCached)
			{
				newCard.SetIsEventCachedCardDuplicate(true);
			}
		}
	}

	/// <summary>
	/// These defaults stay in place until Setup copies the effect state's params.
	/// </summary>
	private CardPile paramTargetPile = CardPile.None;
	private int paramDesiredNumCopies;
	private bool paramIsPermanent = false;
	private bool paramSkipAddAnimation = false;
}
