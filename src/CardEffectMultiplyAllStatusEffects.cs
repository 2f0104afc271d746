/*
 * Multiplies the stack count of every status effect on each target, whatever its category, by the
 * card's parameter. Targets are visited from last to first. Each target's stacks are read into a
 * pooled list, and the gap between the multiplied and current counts is added as new stacks. The
 * status parameters are built once and shared by every addition.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

[SearchWindowPath("Status Effects")]
public sealed class CardEffectMultiplyAllStatusEffects : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new("Multiplier"),
        };
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        using (GenericPools.Get(out CharacterState.AddStatusEffectParams statusParams))
        {
            statusParams.ApplyEffectParams<CardEffectMultiplyAllStatusEffects>(cardEffectState, cardEffectParams);
            using (GenericPools.GetList(out List<CharacterState.StatusEffectStack> statusEffectStacks))
            {
                for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
                {
                    CharacterState cardEffectParamsTarget = cardEffectParams.targets[i];

                    cardEffectParamsTarget.GetStatusEffects(ref statusEffectStacks);

                    foreach (CharacterState.StatusEffectStack stack in statusEffectStacks)
                    {
                        {
                            string statusId = stack.State.GetStatusId();
                            int multiplier = cardEffectState.GetParamInt();
                            int currentCount = stack.Count;
                            // With 4 stacks and a multiplier of 3, the new count is 12, so 8
                            // stacks are added. Multipliers of 1 or less add nothing, and no
                            // stacks are ever removed.
                            int newStackCount = (currentCount * multiplier);
                            if (newStackCount > 0)
                            {
                                int addCount = newStackCount - currentCount;
                                if (addCount > 0)
                                    cardEffectParamsTarget.AddStatusEffect(statusId, addCount, statusParams, null, true, cardEffectParams.isFromHiddenTrigger);
                            }
                        }
                    }
                }
            }

            yield break;
        }
    }
}
