/*
 * Decides whether a hit ignores armor by checking three sources in order: the source card, or else
 * the attacker's spawner card, for an ignore-armor trait; then the relic for ascend or descend
 * damage effects; then the attacker's piercing status. The first match returns true.
 */
using System;
using UnityEngine;

public static class DamageHelper
{
    public static bool IsPiercingDamage(CardState sourceDamageCard, RelicState damageSourceRelic, CharacterState attacker = null, Damage.Type damageType = Damage.Type.Default)
    {
        CardState cardState = sourceDamageCard;
        if (cardState == null && attacker != null)
        {
            cardState = attacker.GetSpawnerCard();
        }
        if (cardState != null && cardState.HasTrait<CardTraitIgnoreArmor>())
        {
            return true;
        }
        if (damageSourceRelic != null && (damageSourceRelic.HasEffectOfType<RelicEffectDamageEnemyOnAscend>() || damageSourceRelic.HasEffectOfType<RelicEffectDamageEnemyOnDescend>()))
        {
            return true;
        }
        // The attacker's status counts only when no card was passed in. A spawner card found
        // earlier does not block this check.
        if (sourceDamageCard == null)
        {
            if (attacker != null)
            {
                if (attacker.HasStatusEffect("piercing"))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
