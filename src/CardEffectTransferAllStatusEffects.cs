/*
 * Card effect that gathers every stack of one status from all heroes and monsters in the first
 * target's room and redistributes them among the targets. The status is chosen by the helper
 * inherited from CardEffectAddStatusEffect, and charsInTargetRoom is a buffer reused and cleared
 * on each call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SearchWindowPath("Status Effects")]
public sealed class CardEffectTransferAllStatusEffects : CardEffectAddStatusEffect
{
	private List<CharacterState> charsInTargetRoom = new List<CharacterState>();

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects),
				new PropDescription("Status Effect To Transfer", "If more than one provided, chooses one at random")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseStatusEffectStackMultiplier),
				new PropDescription("Use Status Effect Stack Multiplier", "Multiply the number of stacks added by the number of this type of status effect the target already has.")
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		StatusEffectStackData statusEffectStack = CardEffectAddStatusEffect.GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.targets, cardEffectParams.selfTarget, coreGameManagers);
		if (statusEffectStack == null)
		{
			yield break;
		}
		// No targets means nothing to split among, and the division below needs a nonzero count.
		if (cardEffectParams.targets.Count <= 0)
		{
			yield break;
		}
		// The room is taken from the first target only.
		RoomState currentRoom = cardEffectParams.targets[0].GetCurrentRoom();
		charsInTargetRoom.Clear();
		currentRoom.AddCharactersToList(charsInTargetRoom, Team.Type.Heroes | Team.Type.Monsters, false, true);
		CharacterState.RemoveStatusEffectParams removeStatusEffectParams = new CharacterState.RemoveStatusEffectParams
		{
			showNotification = true,
			sourceRelicState = cardEffectParams.sourceRelic,
			sourceCardState = cardEffectParams.playedCard
		};
		int totalStacks = 0;
		// Removes all stacks of the status from each character in the room, including any targets
		// listed there, and sums them.
		foreach (CharacterState character in charsInTargetRoom)
		{
			int statusEffectStacks = character.GetStatusEffectStacks(statusEffectStack.statusId);
			totalStacks += statusEffectStacks;
			character.RemoveStatusEffect(statusEffectStack.statusId, statusEffectStacks, removeStatusEffectParams);
		}
		// Even split with the leftover going to the target at index 0, e.g. 7 stacks over 3
		// targets gives 2, 2 and 3.
		int stacksPerTarget = Mathf.FloorToInt((float)totalStacks / (float)cardEffectParams.targets.Count);
		int remainder = totalStacks % cardEffectParams.targets.Count;
		for (int targetIndex = cardEffectParams.targets.Count - 1; targetIndex >= 0; targetIndex--)
		{
			CharacterState target = cardEffectParams.targets[targetIndex];
			CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams
			{
				sourceRelicState = cardEffectParams.sourceRelic,
				sourceIsHero = (cardEffectState.GetSourceTeamType() == Team.Type.Heroes),
				fromEffectType = typeof(CardEffectTransferAllStatusEffects)
			};
			// Index 0 is reached last because the loop runs backwards, so it receives the
			// remainder.
			int count = ((targetIndex == 0) ? (stacksPerTarget + remainder) : stacksPerTarget);
			target.AddStatusEffect(statusEffectStack.statusId, count, addStatusEffectParams);
		}
	}
}
