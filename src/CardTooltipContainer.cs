/// <summary>
/// The tooltips beside a focused card.
/// </summary>
public static class CardTooltipContainer
{
	/// <summary>
	/// Whether a card's lore tooltip shows: as the player's preferences say, always, or never.
	/// </summary>
	public enum LoreTooltipSetting
	{
		Preferences,
		Always,
		Never,
	}
}
