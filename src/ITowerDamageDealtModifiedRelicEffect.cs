/// <summary>
/// Relic effect that returns a modified damage-dealt value; the target is optional and defaults to
/// null.
/// </summary>
public interface ITowerDamageDealtModifiedRelicEffect : IRelicEffect {
    int ApplyModifiedDamageDealt(int previousDamage, RelicEffectParams relicEffectParams, bool notifyTriggered, CharacterState targetCharacter = null);
}
