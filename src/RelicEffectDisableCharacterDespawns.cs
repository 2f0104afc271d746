/// <summary>
/// Marker effect: while it is held, cards that despawn units do nothing (CardEffectDespawnCharacter).
/// </summary>
public sealed class RelicEffectDisableCharacterDespawns : RelicEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}
}
