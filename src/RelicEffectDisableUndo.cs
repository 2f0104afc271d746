/// <summary>
/// Marker effect (mutators): card plays can't be undone.
/// </summary>
public sealed class RelicEffectDisableUndo : RelicEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}
}
