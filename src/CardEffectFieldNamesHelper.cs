public static class CardEffectFieldNamesHelper
{
	/// <summary>
	/// The serialized field of CardEffectData the name stands for: ParamInt is "paramInt".
	/// </summary>
	public static string GetFieldName(CardEffectFieldNames fieldName)
	{
		string enumName = fieldName.ToString();
		return char.ToLowerInvariant(enumName[0]) + enumName.Substring(1);
	}
}
