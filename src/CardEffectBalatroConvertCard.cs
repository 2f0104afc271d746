/*
 * Replaces the parent card with a number of copies of a destination card, placed in the pile where
 * the original was. ApplyEffect does nothing in preview mode or without a card manager. It first
 * loads the destination card behind a spinner task and waits for that load to finish. It then
 * records the original's pile, purges the original (through the hand purge path if the card is in
 * hand) and adds ParamInt copies. The tooltip helpers build a temporary card state from the
 * destination data so the generated card can be shown.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using TitanClient.Scripts.Data.Code.Tooltips;
using UnityEngine;

[SearchWindowPath("Cards")]
public sealed class CardEffectBalatroConvertCard : CardEffectBase, ICardEffectConvertCard
{
	public override bool CanApplyInPreviewMode
	{
		get
		{
			return false;
		}
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardData),
				new PropDescription("Destination Card", "", null)
			},
			{
				RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamInt),
				new PropDescription("Number of Cards", "", null)
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardManager cardManager = coreGameManagers.GetCardManager();
		SaveManager saveManager = coreGameManagers.GetSaveManager();
		if (cardManager == null)
		{
			yield break;
		}
		if (saveManager.PreviewMode)
		{
			yield break;
		}
		CardState originalCard = cardEffectState.GetParentCardState();
		CardData destinationCard = cardEffectState.GetParamCardData();
		// The completion callback sets this flag, and WaitUntil checks it each frame, so nothing
		// below runs until the load has finished.
		bool loadingDone = false;
		LoadingScreen.AddTask(new LoadAdditionalCards(new List<CardData> { destinationCard }, true, LoadingScreen.DisplayStyle.Spinner, delegate
		{
			loadingDone = true;
		}), true);
		yield return new WaitUntil(() => loadingDone);
		// The pile is read here, before the purge below removes the original card.
		CardPile pileLocation = cardManager.GetCardPileLocation(originalCard);
		if (cardManager.IsCardInHand(originalCard))
		{
			CardManager.DiscardCardParams parameters = new CardManager.DiscardCardParams
			{
				discardCard = originalCard,
				triggeredByCard = true,
				wasPlayed = false,
				overrideDiscardEffect = HandUI.DiscardEffect.Purged
			};
			yield return cardManager.PurgeCardFromHand(parameters, false);
		}
		else
		{
			yield return cardManager.PurgeCard(originalCard, false);
		}
		int paramInt = cardEffectState.GetParamInt();
		// A ParamInt of 0 or less adds nothing, so the original ends up purged with no
		// replacement.
		for (int i = 0; i < paramInt; i++)
		{
			cardManager.AddCard(destinationCard, pileLocation, 1, 1, false, true, null, true, 1f);
		}
		yield break;
	}

	public override bool CreateAdditionalTooltips(CardEffectData cardEffectData, List<TooltipContent> content, SaveManager saveManager, CardState sourceCardState = null)
	{
		CardData cardDataForTooltips = this.GetGeneratedCardDataForTooltip(cardEffectData);
		CardState cardStateForTooltip = this.GetGeneratedCardStateForTooltip(cardEffectData);
		string text = "CardEffectConvertBattleCard_TooltipTitle".Localize(null);
		string tooltipContentForGeneratedCard = CardTooltipHelper.GetTooltipContentForGeneratedCard(cardDataForTooltips, cardStateForTooltip, saveManager, true);
		content.Add(new TooltipContent(text, tooltipContentForGeneratedCard, TooltipDesigner.TooltipDesignType.Default, cardDataForTooltips.GetID(), false, false));
		return true;
	}

	public CardData GetGeneratedCardDataForTooltip(ICardEffectDataOrState cardEffect)
	{
		return cardEffect.GetParamCardData();
	}

	public CardState GetGeneratedCardStateForTooltip(ICardEffectDataOrState cardEffect)
	{
		return new CardState(cardEffect.GetParamCardData(), null, true);
	}
}
