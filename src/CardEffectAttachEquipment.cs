/*
 * Attaches the played card as equipment to the first target and replaces any equipment that unit
 * already carries. TestEffect needs a target. When an upgrade parameter is set, the target must
 * also pass every filter of that upgrade. ApplyEffect does nothing if the card is already equipped
 * on that unit; otherwise it removes all existing equipment before adding the new card.
 * GetDropTarget is the target lookup both methods share, and the card text comes from the
 * upgrade's own text.
 */
using System.Collections;
using System.Collections.Generic;

[SearchWindowPath("Equipment")]
public class CardEffectAttachEquipment : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData),
				new PropDescription("Upgrade", "", null)
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		CharacterState dropTarget = CardEffectAttachEquipment.GetDropTarget(cardEffectParams);
		if (dropTarget == null)
		{
			return false;
		}
		CardUpgradeData paramCardUpgradeData = cardEffectState.GetParamCardUpgradeData();
		if (paramCardUpgradeData != null)
		{
			// A single failing filter rejects the target. With no upgrade data the target is
			// accepted without checks.
			foreach (CardUpgradeMaskData cardUpgradeMaskData in paramCardUpgradeData.GetFilters())
			{
				if (!cardUpgradeMaskData.FilterCharacter(dropTarget, coreGameManagers.GetRelicManager()))
				{
					return false;
				}
			}
		}
		return true;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CharacterState dropTarget = CardEffectAttachEquipment.GetDropTarget(cardEffectParams);
		if (dropTarget == null)
		{
			yield break;
		}
		// Without this check, playing onto a unit that already holds this card would strip it and
		// then add it again.
		if (dropTarget.GetEquipment().Contains(cardEffectParams.playedCard))
		{
			yield break;
		}
		if (dropTarget.GetHasEquipment())
		{
			yield return dropTarget.RemoveAllEquipment(coreGameManagers.GetCombatManager());
		}
		yield return dropTarget.AddEquipment(cardEffectParams.playedCard, coreGameManagers, false);
		yield break;
	}

	/// <summary>
	/// Only the first target counts. A null or empty target list gives null, which both callers
	/// treat as failure.
	/// </summary>
	private static CharacterState GetDropTarget(CardEffectParams cardEffectParams)
	{
		List<CharacterState> targets = cardEffectParams.targets;
		if (targets == null)
		{
			return null;
		}
		if (targets != null && targets.Count <= 0)
		{
			return null;
		}
		return cardEffectParams.targets[0];
	}

	public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		string text;
		CardUpgradeData paramCardUpgradeData = cardEffectState.GetParamCardUpgradeData();
		if (paramCardUpgradeData == null)
		{
			return string.Empty;
		}
		paramCardUpgradeData.GetCardText(out text, cardEffectState.GetParentCardState(), null, null, true);
		return text;
	}
}
