/*
 * Tries to apply the configured card upgrade to every card in hand. Each card that accepts it gets
 * its body text rebuilt, its hand entry refreshed and, when it has a UI, an enhance effect. One
 * Pyre notification follows if at least one card changed. The tooltip methods list the status ids
 * carried by the upgrade and show the upgrade's own tooltips. The effect is disabled after the
 * boss dies and in preview mode.
 */
using System.Collections;
using System.Collections.Generic;

[SearchWindowPath("Card Upgrade")]
public sealed class CardEffectAddTempCardUpgradeToCardsInHand : CardEffectBase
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
		foreach (CardState cardInHand in cardDataManager.GetHand(false))
		{
			// The upgrade helper decides per card whether the upgrade applies; cards it refuses
			// are left untouched.
			if (CardUpgradeHelper.TryApplyUpgradeToCard(cardInHand, cardUpgradeData, true, cardEffectParams.isFromHiddenTrigger, coreGameManagers, out CardUpgradeState _))
			{
				cardInHand.UpdateCardBodyText();
				cardDataManager.RefreshCardInHand(cardInHand);
				CardUI cardUI = cardDataManager.GetCardInHand(cardInHand);
				// A card state can have no UI object, so the enhance effect is only played when
				// one exists.
				if (cardUI != null)
				{
					cardUI.ShowEnhanceFX();
				}
				// The flag makes the notification fire once for the whole hand, not once per
				// upgraded card.
				upgradedAnyCard = true;
			}
		}
		if (upgradedAnyCard)
		{
			ShowPyreNotification(cardEffectState, coreGameManagers.GetSaveManager(), sysManagers.GetPopupNotificationManager());
		}
		yield break;
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
	}

	/// <summary>
	/// Static so tooltip code can collect status ids from the effect data alone, without a runtime
	/// effect state.
	/// </summary>
	public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
	{
		foreach (StatusEffectStackData statusEffectStackData in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades())
		{
			outStatusIdList.Add(statusEffectStackData.statusId);
		}
	}

	public override void CreateAdditionalTooltips(CardEffectState cardEffectState, TooltipContainer tooltipContainer, SaveManager saveManager)
	{
		// A throwaway upgrade state is built only for display and is paired with CardState.None,
		// so no real card is touched.
		CardUpgradeState cardUpgradeState = new CardUpgradeState();
		cardUpgradeState.Setup(cardEffectState.GetParamCardUpgradeData());
		tooltipContainer.AddTooltipsCardUpgrade(CardState.None, cardUpgradeState, saveManager);
		tooltipContainer.AddTooltipsUpgradedCardTraits(cardUpgradeState);
	}
}
