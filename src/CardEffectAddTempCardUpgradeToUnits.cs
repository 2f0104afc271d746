/// <summary>
/// Reuses the inherited unit-upgrade behaviour but limits the editor's lifetime choice to temporary
/// values. Setup stores the chosen lifetime in the inherited upgradeLifetime field.
/// </summary>
[SearchWindowPath("Card Upgrade")]
public sealed class CardEffectAddTempCardUpgradeToUnits : CardEffectAddCardUpgradeToUnits
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData),
				new PropDescription("Card Upgrade")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt1),
				new PropDescription("Upgrade Lifetime").WithTooltip(CardUpgradeHelper.UpgradeLifetimeTempOnlyEditorTooltip).WithEnumProvider(typeof(UnitUpgradeLifetimeTempOnly))
			}
		};
	}

	public override void Setup(CardEffectState cardEffectState)
	{
		// The integer picked from UnitUpgradeLifetimeTempOnly is read by number as
		// UnitUpgradeLifetime, with no range check.
		upgradeLifetime = (UnitUpgradeLifetime)cardEffectState.GetAdditionalParamInt1();
	}
}
