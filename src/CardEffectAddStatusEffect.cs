/*
 * Adds the effect's status-effect stacks to each valid target and reports those stacks for card
 * text, tooltips and previews. ApplyEffect builds one AddStatusEffectParams from the effect state
 * and play, then hands every stack to each target's AddStatusEffect. GetStatusEffectStack predicts
 * the first stack's count on one character, with relic modifiers applied only when the effect
 * allows them. GetCardText shows the relic-modified counts, while GetTooltipsStatusList uses the
 * authored status ids.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adds the effect's status effects to each target.
/// </summary>
[SearchWindowPath("Status Effects")]
public class CardEffectAddStatusEffect : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects),
				new PropDescription("Status Effects")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.DisallowStatusEffectStackModifiers),
				new PropDescription("Disallow Stack Modifiers", "Relics and other status effects do not change the stacks added.")
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		// Both a target and at least one stack are needed; an empty stack array makes the test
		// fail even when there are targets.
		return cardEffectParams.targets.Count > 0 && cardEffectState.GetParamStatusEffectStackData().Length > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		// The data stores the opposite flag, so true here lets relics and other status effects
		// change the stacks added.
		bool allowModification = !cardEffectState.GetDisallowStatusEffectStackModifiers();
		// One params object serves every target and every stack. Its source type is this effect's
		// runtime type, so a subclass reports itself rather than this class.
		CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams();
		addStatusEffectParams.ApplyEffectParams(cardEffectState, cardEffectParams);
		addStatusEffectParams.fromEffectType = GetType();
		// Targets are visited by index from last to first.
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState target = cardEffectParams.targets[i];
			if (target == null || target.IsDestroyed || !IsTargetValid(cardEffectState, target))
			{
				continue;
			}
			foreach (StatusEffectStackData stack in cardEffectState.GetParamStatusEffectStackData())
			{
				// The stacks are added in array order. The self target and the hidden-trigger flag
				// of the play pass through unchanged.
				target.AddStatusEffect(stack.statusId, stack.count, addStatusEffectParams, cardEffectParams.selfTarget, allowModification, cardEffectParams.isFromHiddenTrigger);
			}
		}
		yield break;
	}

	/// <summary>
	/// The first status effect of the data as it would be added to the first target (or to the
	/// self target when there is none); null when the data has none.
	/// </summary>
	public static StatusEffectStackData GetStatusEffectStack(CardEffectData cardEffectData, CardEffectState cardEffectState, List<CharacterState> targets, CharacterState selfTarget, ICoreGameManagers coreGameManagers)
	{
		// The state's stacks come first. The authored data is read only when the state has none.
		StatusEffectStackData[] stacks = cardEffectState.GetParamStatusEffectStackData();
		if (stacks == null || stacks.Length == 0)
		{
			stacks = cardEffectData.GetParamStatusEffects();
		}
		if (stacks == null || stacks.Length == 0)
		{
			return null;
		}
		// With no targets, the self target stands in, and it may itself be null.
		CharacterState onCharacter = targets != null && targets.Count > 0 ? targets[0] : selfTarget;
		// A new object holds the status id and count, so setting the count below leaves the
		// authored stack unchanged.
		StatusEffectStackData stack = new StatusEffectStackData
		{
			statusId = stacks[0].statusId,
			count = stacks[0].count
		};
		RelicManager relicManager = coreGameManagers.GetRelicManager();
		if (!cardEffectState.GetDisallowStatusEffectStackModifiers() && relicManager != null)
		{
			// The count is replaced by the relic-modified value for that character. It is skipped
			// when modifiers are disallowed or there is no relic manager.
			stack.count = relicManager.GetStatusEffectStacksModifiedByRelics(stack, onCharacter);
		}
		return stack;
	}

	/// <summary>
	/// Each status effect as the card shows it, one a line.
	/// </summary>
	public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		List<string> lines = new List<string>();
		// No character is given, so only the card's context and relics shape the counts shown. An
		// empty array yields an empty string.
		StatusEffectStackData[] stacks = cardEffectState.GetParamStatusEffectStackDataModified(relicManager, null, cardEffectState.GetParentCardState());
		foreach (StatusEffectStackData stack in stacks)
		{
			lines.Add(CardTextHelper.GetStatusEffectText(stack.statusId, stack.count));
		}
		return string.Join(System.Environment.NewLine, lines);
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		// Ids are appended without clearing the list, and a status listed twice is added twice.
		foreach (StatusEffectStackData stack in cardEffectState.GetParamStatusEffectStackData())
		{
			outStatusIdList.Add(stack.statusId);
		}
	}
}
