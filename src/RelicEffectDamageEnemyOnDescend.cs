/// <summary>
/// An enemy a card moves down a floor takes DamageAmount damage (HeroManager); damage from this relic ignores armor (DamageHelper).
/// </summary>
public sealed class RelicEffectDamageEnemyOnDescend : RelicEffectBase
{
	public int DamageAmount { get; private set; }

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
		base.Initialize(relicState, relicData, relicEffectData);
		DamageAmount = relicEffectData.GetParamInt();
	}
}
