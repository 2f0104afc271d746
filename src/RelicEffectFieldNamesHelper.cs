using System.Collections.Generic;

public static class RelicEffectFieldNamesHelper
{
	private static readonly Dictionary<RelicEffectFieldNames, string> fieldNames = new Dictionary<RelicEffectFieldNames, string>();

	/// <summary>
	/// The serialized field of RelicEffectData the name stands for: ParamInt is "paramInt".
	/// </summary>
	public static string GetFieldName(RelicEffectFieldNames fieldName)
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
