/// <summary>
/// Marker effect: the champion upgrade screen offers its choice again while uses remain.
/// </summary>
public sealed class RelicEffectExtraChampionUpgrades : RelicEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}
}
