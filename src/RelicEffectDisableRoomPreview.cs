/// <summary>
/// Marker effect (mutators): the room preview is not shown.
/// </summary>
public sealed class RelicEffectDisableRoomPreview : RelicEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}
}
