/// <summary>
/// Lets a relic effect expose the status effects, with stacks, that it holds.
/// </summary>
public interface IStatusEffectRelicEffect {
    StatusEffectStackData[] GetStatusEffects();
}
