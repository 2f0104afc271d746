using System.Collections;

/// <summary>
/// Gives each target unit the ability card the effect names; with none, takes the unit's ability
/// away.
/// </summary>
[SearchWindowPath("Unit Abilities")]
public sealed class CardEffectAddAbility : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardData),
				new PropDescription("Ability", "None takes the ability away")
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState target = cardEffectParams.targets[i];
			if (target != null && !target.IsDestroyed)
			{
				yield return target.SetUnitAbility(cardEffectState.GetParamCardData(), false);
			}
		}
	}
}
