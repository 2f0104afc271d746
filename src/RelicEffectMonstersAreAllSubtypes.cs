/// <summary>
/// Every monster counts as having every subtype, for the subtype checks of cards and effects.
/// </summary>
public sealed class RelicEffectMonstersAreAllSubtypes : RelicEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public bool IsValidSubtype(SubtypeData subtype)
	{
		return subtype != null && !subtype.IsNone;
	}
}
