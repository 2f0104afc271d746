/*
 * Queues a temporary upgrade for whichever card is drawn next, optionally charging gold first. The
 * gold price is the absolute value of the additional integer param, so a negative setting costs
 * the same as a positive one. TestEffect blocks the effect when the player has less gold than the
 * price. ApplyEffect waits for the deduction, then builds the upgrade state and hands it to the
 * card manager. The effect is disabled after the boss dies and in preview mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SearchWindowPath("Card Upgrade")]
public sealed class CardEffectAddTempCardUpgradeToNextDrawnCard : CardEffectBase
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
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData), new PropDescription("Card Upgrade")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt), new PropDescription("Required Gold").WithTooltip("Optional Amount of Coin Needed in Order to Apply Upgrade")}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		// Example: a setting of -20 or 20 gives a price of 20, and a player holding 15 gold fails
		// the test. A setting of 0 is free.
		int requiredGold = Mathf.Abs(cardEffectState.GetAdditionalParamInt());
		if (requiredGold > 0 && coreGameManagers.GetSaveManager().GetGold() < requiredGold)
		{
			return false;
		}
		return true;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		int goldCost = Mathf.Abs(cardEffectState.GetAdditionalParamInt());
		if (goldCost > 0)
		{
			// Yielding makes the gold deduction finish before the upgrade is queued. ApplyEffect
			// does not check the balance again itself.
			yield return coreGameManagers.GetPlayerManager().AdjustGold(-goldCost);
		}
		CardUpgradeState cardUpgradeState = new CardUpgradeState();
		cardUpgradeState.Setup(cardEffectState.GetParamCardUpgradeData(), false, cardEffectParams.isFromHiddenTrigger);
		// The card manager, not this effect, later attaches the upgrade when the next card is
		// drawn.
		coreGameManagers.GetCardManager().AddTempCardUpgradeToNextDrawnCard(cardUpgradeState);
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
	}

	/// <summary>
	/// Static so the tooltip status ids can come from the effect data alone.
	/// </summary>
	public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
	{
		foreach (StatusEffectStackData statusEffectStackData in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades())
		{
			outStatusIdList.Add(statusEffectStackData.statusId);
		}
	}
}
