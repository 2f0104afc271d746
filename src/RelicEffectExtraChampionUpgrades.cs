/// <summary>
/// The champion upgrade screen offers its choice again, ExtraUpgrades more times (ChampionUpgradeRewardData.NumUses).
/// </summary>
public sealed class RelicEffectExtraChampionUpgrades : RelicEffectBase
{
	public int ExtraUpgrades { get; private set; }

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			[RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamInt)]
				= new PropDescription("Extra upgrades")
		};
	}

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		ExtraUpgrades = relicEffectData.GetParamInt();
	}
}
