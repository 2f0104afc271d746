/// <summary>
/// Adds to the dragon's hoard the param int for each stack, on the targets, of the effect's first
/// status effect.
/// </summary>
[SearchWindowPath("Misc")]
public sealed class CardEffectAdjustDragonsHoardPerStatusEffect : CardEffectAdjustDragonsHoard
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Hoard Change Per Stack")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects),
				new PropDescription("Status Effect To Count")
			}
		};
	}

	protected override int GetHoardChange(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		StatusEffectStackData[] statusEffects = cardEffectState.GetParamStatusEffectStackData();
		if (statusEffects == null || statusEffects.Length == 0)
		{
			return 0;
		}
		int stacks = 0;
		foreach (CharacterState target in cardEffectParams.targets)
		{
			if (target != null)
			{
				stacks += target.GetStatusEffectStacks(statusEffects[0].statusId);
			}
		}
		return stacks * cardEffectState.GetParamInt();
	}
}
