/// <summary>
/// Builds a relic effect's inspector descriptions one field at a time.
/// </summary>
public sealed class PropDescriptionBuilder
{
	private readonly PropDescriptions descriptions = new PropDescriptions();

	public void Add(RelicEffectFieldNames fieldName, string displayName)
	{
		descriptions[RelicEffectFieldNamesHelper.GetFieldName(fieldName)] = new PropDescription(displayName);
	}

	public PropDescriptions Build()
	{
		return descriptions;
	}
}
