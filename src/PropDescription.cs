using System;

/// <summary>
/// How the editor inspector shows one parameter field of an effect: its label, tooltip, the enum
/// its int value stands for, and whether it is shown.
/// </summary>
public sealed class PropDescription
{
	public string FieldName { get; }

	public string Tooltip { get; private set; }

	public Type EnumType { get; private set; }

	public bool Visible { get; }

	public PropDescription(string fieldName, string tooltip = "", Type enumType = null, bool visible = true)
	{
		FieldName = fieldName;
		Tooltip = tooltip;
		EnumType = enumType;
		Visible = visible;
	}

	public PropDescription WithTooltip(string tooltip)
	{
		Tooltip = tooltip;
		return this;
	}

	public PropDescription WithEnumProvider(Type enumType)
	{
		EnumType = enumType;
		return this;
	}
}
