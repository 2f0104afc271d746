/// <summary>
/// Relic effect called with a damage amount and the run's managers; it returns nothing.
/// </summary>
public interface ITowerDamageTakenRelicEffect : IRelicEffect {
    void TriggerEffectOnDamage(int damage, IGameRunManagers gameRunManagers);
}
