/// <summary>
/// A unit that activates its ability takes DamageAmount damage.
/// </summary>
public sealed class RelicEffectDamageOnUnitAbility : RelicEffectBase
{
	/// <summary>
	/// Fixed once Initialize has run.
	/// </summary>
	public int DamageAmount { get; private set; }

	/// <summary>
	/// Labels the paramInt field as Damage in the editor inspector.
	/// </summary>
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			[RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamInt)]
				= new PropDescription("Damage")
		};
	}

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		// The base stores the source relic state, data and effect data that NotifyRelicTriggered
		// and GetRelicDataId read.
		base.Initialize(relicState, relicData, relicEffectData);
		// Read once here, so later edits to the effect data do not change DamageAmount.
		DamageAmount = relicEffectData.GetParamInt();
	}
}
