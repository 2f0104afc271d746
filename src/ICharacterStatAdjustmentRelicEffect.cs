/// <summary>
/// Computes a stat adjustment for character data on a team, using the relic manager.
/// </summary>
public interface ICharacterStatAdjustmentRelicEffect
{
	CharacterStatAdjustment GetStatAdjustment(CharacterData characterData, Team.Type team, RelicManager relicManager);
}
