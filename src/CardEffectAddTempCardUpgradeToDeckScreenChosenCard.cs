/*
 * Defers a temporary card upgrade until the player picks a card on the deck screen. ApplyEffect
 * only registers a callback for when the deck screen activates and then ends, so the upgrade
 * happens later. That callback registers a second delegate on the DeckScreen. When a card is
 * chosen, the delegate builds a fresh upgrade state and checks it against every filter. It then
 * plays the upgrade animation, adds the upgrade to the card's temporary modifiers and refreshes
 * the card. A chosen card that fails any filter is left unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SearchWindowPath("Card Upgrade")]
public sealed class CardEffectAddTempCardUpgradeToDeckScreenChosenCard : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData),
				new PropDescription("Card Upgrade")
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		// Without upgrade data nothing is registered, so the deck screen opens with no upgrade
		// attached.
		if (cardEffectState.GetParamCardUpgradeData() == null)
		{
			yield break;
		}
		// The closure keeps cardEffectState and coreGameManagers and reads the upgrade data and
		// managers again when the screen activates.
		sysManagers.GetScreenManager().OnScreenActivated(ScreenName.Deck, delegate(IScreen screen)
		{
			DeckScreen deckScreen;
			// Activations whose screen object is not a DeckScreen are ignored.
			if ((deckScreen = screen as DeckScreen) != null)
			{
				AddCardChosenDelegate(deckScreen, cardEffectState.GetParamCardUpgradeData(), 
					coreGameManagers.GetCardManager(), coreGameManagers.GetRelicManager());
			}
		});
	}

	private void AddCardChosenDelegate(DeckScreen deckScreen, CardUpgradeData cardUpgradeData,
		CardManager cardManager, RelicManager relicManager)
	{
		if (deckScreen == null)
		{
			return;
		}
		deckScreen.AddDeckScreenCardStateChosenDelegate(delegate (CardState chosenCardState)
		{
			// A cancelled deck screen hands null: no card is upgraded.
			if (chosenCardState == null)
			{
				return;
			}
			// A new upgrade state is built for each choice, so choices never share one state
			// object.
			CardUpgradeState cardUpgradeState = new CardUpgradeState();
			cardUpgradeState.Setup(cardUpgradeData);
			List<CardUpgradeMaskData> filters = cardUpgradeState.GetFilters();
			// A null filter list means no restriction. The first filter that rejects the card ends
			// the delegate before any animation or modifier change.
			if (filters != null)
			{
				foreach (CardUpgradeMaskData cardUpgradeMaskData in filters)
				{
					if (!cardUpgradeMaskData.FilterCard(chosenCardState, relicManager))
					{
						return;
					}
				}
			}
			// The animation is dispatched before the modifier is added, and it is described as
			// moving from CardPile.None to the top of the deck pile.
			CardAnimator.CardUpgradeAnimationInfo param = new CardAnimator.CardUpgradeAnimationInfo(chosenCardState, cardUpgradeState, CardPile.None, CardPile.DeckPileTop);
			CardAnimator.DoAddRecentCardUpgrade.Dispatch(param);
			chosenCardState.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState);
			chosenCardState.UpdateCardBodyText();
			// The card manager may be null here; the null-conditional then skips the hand refresh.
			cardManager?.RefreshCardInHand(chosenCardState, true, false, false);
		});
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
	}

	/// <summary>
	/// Static so the status ids can be gathered from the effect data without an effect state.
	/// </summary>
	public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
	{
		foreach (StatusEffectStackData statusEffectStackData in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades())
		{
			outStatusIdList.Add(statusEffectStackData.statusId);
		}
	}
}
