/// <summary>
/// Applies modifiedCost to cards that heal, checking three ways in turn. These are an effect state
/// whose type is CardEffectHeal or derives from it, a trigger effect named exactly
/// "CardEffectHeal", or a spawned unit whose OnSpawn trigger adds the "regen" status. The first
/// match returns; no match gives 0, and the played cost is always 0.
/// </summary>
public class RoomStateHealCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager)
    {
        // A card just needs one instance of the effect to cover it
        foreach (CardEffectState effect in cardState.GetEffectStates())
        {
            // IsAssignableFrom also accepts subclasses of CardEffectHeal, unlike the name
            // comparison below, which matches only that exact name.
            if (typeof(CardEffectHeal).IsAssignableFrom(effect.GetCardEffect().GetType()))
            {
                return modifiedCost;
            }
        }
        foreach (CardTriggerEffectData triggerEffect in cardState.GetCardTriggers())
        {
            foreach (CardEffectData effect in triggerEffect.GetCardEffects())
            {
                if (effect.GetEffectStateName() == "CardEffectHeal")
                {
                    return modifiedCost;
                }
            }
        }

        // We don't know if any activated effects are healing, so default to not reducing card cost

        CharacterData spawnChar = cardState.GetSpawnCharacterData();
        // A unit card counts when any OnSpawn add-status effect lists regen, whatever its stack
        // count.
        if (spawnChar != null)
        {
            foreach (CharacterTriggerData characterTrigger in spawnChar.GetTriggers())
            {
                if (characterTrigger.GetTrigger() == CharacterTriggerData.Trigger.OnSpawn)
                {
                    foreach (CardEffectData characterEffect in characterTrigger.GetEffects())
                    {
                        if (characterEffect.GetEffectStateName() == "CardEffectAddStatusEffect")
                        {
                            foreach (StatusEffectStackData statusEffect in characterEffect.GetParamStatusEffects())
                            {
                                if (statusEffect.statusId == "regen")
                                {
                                    return modifiedCost;
                                }
                            }
                        }
                    }
                }
            }
        }

        return 0;
    }

    public override int GetModifiedCardPlayedCost(CardState cardState, CardStatistics cardStatistics)
    {
        return 0;
    }
}
