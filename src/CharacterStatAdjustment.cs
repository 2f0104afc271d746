/// <summary>
/// Attack and health added to a character's base stats by a relic effect.
/// </summary>
public struct CharacterStatAdjustment
{
	public int attack;
	public int health;
}
