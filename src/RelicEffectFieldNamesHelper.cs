public static class RelicEffectFieldNamesHelper
{
	/// <summary>
	/// The serialized field of RelicEffectData the name stands for: ParamInt is "paramInt".
	/// </summary>
	public static string GetFieldName(RelicEffectFieldNames fieldName)
	{
		string enumName = fieldName.ToString();
		return char.ToLowerInvariant(enumName[0]) + enumName.Substring(1);
	}
}
