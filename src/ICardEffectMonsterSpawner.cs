/// <summary>
/// Card effect that spawns monsters: it checks whether a spawn is possible, then returns the
/// spawned monster and its rally trigger count.
/// </summary>
public interface ICardEffectMonsterSpawner : ICardEffect
{
	bool CanSpawnMonster(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers);

	CharacterState GetSpawnedMonster();

	int GetCardRallyTriggerCount(CardEffectState cardEffectState);
}
