/// <summary>
/// Relic effect that returns an adjusted damage-taken value and is tied to a merchant currency.
/// </summary>
public interface ITowerDamageTakenModifiedRelicEffect : IRelicEffect {
    MerchantData.Currency Currency { get; }

    int ApplyModifiedDamage(int previousDamage, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
