using System.Collections.Generic;

public static class CardEffectFieldNamesHelper
{
	private static readonly Dictionary<CardEffectFieldNames, string> fieldNames = new Dictionary<CardEffectFieldNames, string>();

	/// <summary>
	/// The serialized field of CardEffectData the name stands for: ParamInt is "paramInt".
	/// </summary>
	public static string GetFieldName(CardEffectFieldNames fieldName)
	{
		if (!fieldNames.TryGetValue(fieldName, out string name))
		{
			string enumName = fieldName.ToString();
			name = char.ToLowerInvariant(enumName[0]) + enumName.Substring(1);
			fieldNames[fieldName] = name;
		}
		return name;
	}
}
