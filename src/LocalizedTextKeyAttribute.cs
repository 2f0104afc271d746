using System;

/// <summary>
/// Marks a string field holding a localization key: color and showID set how the inspector shows
/// it, allowNew whether a new key may be made there, hasMultipleKeys whether it names several.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class LocalizedTextKeyAttribute : Attribute
{
	public bool Color { get; }

	public bool ShowID { get; }

	public bool AllowNew { get; }

	public bool HasMultipleKeys { get; }

	public LocalizedTextKeyAttribute(bool color = true, bool showID = false, bool allowNew = true, bool hasMultipleKeys = false)
	{
		Color = color;
		ShowID = showID;
		AllowNew = allowNew;
		HasMultipleKeys = hasMultipleKeys;
	}
}
