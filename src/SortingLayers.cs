/// <summary>
/// Names of the sorting layers that characters are drawn on.
/// </summary>
public static class SortingLayers
{
	public const string Default = "Default";
	public const string CharacterForeground = "CharacterForeground";
}
