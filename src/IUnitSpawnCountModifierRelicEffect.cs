/// <summary>
/// Relic effect that gives a spawn count modifier for a unit spawning on a given team.
/// </summary>
public interface IUnitSpawnCountModifierRelicEffect : IRelicEffect {
	int GetUnitSpawnCountModifier(CharacterData spawningUnitData, Team.Type spawningOnTeam);
}
