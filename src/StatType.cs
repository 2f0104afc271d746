/// <summary>
/// The stats a card's temporary increments raise on the unit it spawns.
/// </summary>
public enum StatType
{
	HP,
	Attack
}
