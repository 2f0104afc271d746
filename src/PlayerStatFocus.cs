/// <summary>
/// Which of the players' stats a friends list is ranked by.
/// </summary>
public struct PlayerStatFocus
{
	public enum PlayerStatType
	{
		AscensionLevel,
		Score,
		WinCount
	}

	public PlayerStatType StatType;
}
