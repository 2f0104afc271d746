/// <summary>
/// Four keyboard starting targets, numbered 1 to 4, pairing front or back with friendly or enemy.
/// </summary>
public enum CardInitialKeyboardTarget {
	FrontFriendly = 1,
	FrontEnemy,
	BackFriendly,
	BackEnemy
}
