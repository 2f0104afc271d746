/// <summary>
/// Runs while the player holds a card selected; focusSpawnPoint is null when nothing is aimed at.
/// </summary>
public interface ISelectedCardUpdateRelicEffect : IRelicEffect
{
	bool TestEffectSelectedCardUpdate(RelicEffectParams relicEffectParams, CardState selectedCardState, ICoreGameManagers coreGameManagers);

	void ApplyEffectSelectedCardUpdate(RelicEffectParams relicEffectParams, CardState selectedCardState, SpawnPoint focusSpawnPoint, ICoreGameManagers coreGameManagers);
}
