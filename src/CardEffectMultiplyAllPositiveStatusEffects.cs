/*
 * Multiplies the stack counts of every positive status effect on each target by the card's
 * parameter. Targets are visited from last to first. For each target, the current stacks are read
 * into a pooled list and the difference between the multiplied and current counts is added. The
 * status parameters used for those additions are built once from this effect's state and
 * parameters.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

[SearchWindowPath("Status Effects")]
public sealed class CardEffectMultiplyAllPositiveStatusEffects : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new("Multiplier"),
        };
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        using (GenericPools.Get(out CharacterState.AddStatusEffectParams statusParams))
        {
            statusParams.ApplyEffectParams<CardEffectMultiplyAllStatusEffects>(cardEffectState, cardEffectParams);

            using (GenericPools.GetList(out List<CharacterState.StatusEffectStack> statusEffectStacks))
            {
                for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
                {
                    CharacterState target = cardEffectParams.targets[i];
                    target.GetStatusEffects(ref statusEffectStacks);

                    foreach (CharacterState.StatusEffectStack stack in statusEffectStacks)
                    {
                        // Only stacks whose display category is Positive are multiplied; all other
                        // stacks are left untouched.
                        if (stack.State.GetDisplayCategory() == StatusEffect.DisplayCategory.Positive)
                        {
                            string statusId = stack.State.GetStatusId();
                            int multiplier = cardEffectState.GetParamInt();
                            int currentCount = stack.Count;
                            // Example: 3 stacks with a multiplier of 2 gives 6, so 3 stacks are
                            // added. A multiplier of 1, 0 or a negative value adds nothing, and
                            // stacks are never removed.
                            int newStackCount = (currentCount * multiplier);
                            
                            if (newStackCount > 0)
                            {
                                int addCount = newStackCount - currentCount;
                                if (addCount > 0)
                                    target.AddStatusEffect(statusId, addCount, statusParams);
                            }
                        }
                    }
                }
            }

            yield break;
        }
    }
}
