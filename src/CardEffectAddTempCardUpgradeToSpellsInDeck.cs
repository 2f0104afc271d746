/*
 * Tries to apply the configured card upgrade to every spell among the cards the card manager
 * returns. Each spell that accepts it gets its body text rebuilt and its hand entry refreshed. An
 * enhance effect plays only for spells that have a hand UI. One Pyre notification is shown if any
 * spell changed. The tooltip methods list the status ids carried by the upgrade. The effect is
 * disabled after the boss dies and in preview mode.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

[SearchWindowPath("Card Upgrade")]
public sealed class CardEffectAddTempCardUpgradeToSpellsInDeck : CardEffectBase
{
	public override bool CanPlayAfterBossDead
	{
		get { return false; }
	}

	public override bool CanApplyInPreviewMode
	{
		get { return false; }
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData), new PropDescription("Card Upgrade")}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		var cardUpgradeData = cardEffectState.GetParamCardUpgradeData();
		var cardDataManager = coreGameManagers.GetCardManager();
		var upgradedAnyCard = false;
		// The pooled list is returned when the using block ends, so no reference to it may be kept
		// afterwards.
		using (GenericPools.GetList(out List<CardState> cardsInfDeck))
		{
			foreach (CardState cardInDeck in cardDataManager.GetAllCards(cardsInfDeck))
			{
				// The spell check comes first and short-circuits, so the upgrade helper is only
				// asked about spells.
				if (cardInDeck.GetCardType() == CardType.Spell &&
					CardUpgradeHelper.TryApplyUpgradeToCard(cardInDeck, cardUpgradeData, true, cardEffectParams.isFromHiddenTrigger, coreGameManagers, out CardUpgradeState _))
				{
					cardInDeck.UpdateCardBodyText();
					cardDataManager.RefreshCardInHand(cardInDeck);
					// A card outside the hand has no hand UI and comes back null, so it gets no
					// enhance effect.
					CardUI cardUI = cardDataManager.GetCardInHand(cardInDeck);
					if (cardUI != null)
					{
						cardUI.ShowEnhanceFX();
					}
					upgradedAnyCard = true;
				}
			}
			// The notification is shown once, after all cards have been tried.
			if (upgradedAnyCard)
			{
				ShowPyreNotification(cardEffectState, coreGameManagers.GetSaveManager(), sysManagers.GetPopupNotificationManager());
			}
		}
		yield break;
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
	}

	public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
	{
		foreach (StatusEffectStackData statusEffectStackData in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades())
		{
			outStatusIdList.Add(statusEffectStackData.statusId);
		}
	}
}
