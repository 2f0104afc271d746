using UnityEngine;

/// <summary>
/// The colours notifications and texts are shown in, by kind.
/// </summary>
public sealed class ColorDisplayData : GameData
{
	public enum ColorType
	{
		Default
	}
}
