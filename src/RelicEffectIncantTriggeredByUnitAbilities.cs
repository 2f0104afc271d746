/// <summary>
/// Marker effect: activating a unit ability also counts as a spell played for the units' triggers.
/// </summary>
public sealed class RelicEffectIncantTriggeredByUnitAbilities : RelicEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}
}
