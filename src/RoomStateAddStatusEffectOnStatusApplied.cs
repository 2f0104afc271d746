/*
 * Grants bonus stacks whenever a listed status is applied to a character. On a matching status it
 * queues an OnQueuedStatusEffectToAdd trigger carrying the status id, the bonus count and this
 * instance's tracking id. When that trigger fires, only the instance whose id matches adds the
 * bonus stacks, with fromRoomModifier set. The applied handler then ignores that addition, so the
 * bonus never feeds itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class RoomStateAddStatusEffectOnStatusApplied : RoomStateModifierBase, IRoomStateOnStatusEffectAppliedModifier, IRoomStateOnCharacterTriggerModifier
{
    /// <summary>
    /// This counter is shared by all instances. The pre-increment in Initialize makes the first id
    /// 1, so each initialized instance answers only to triggers it queued itself.
    /// </summary>
    private static int trackingIdCounter = 0;

    private int thisInstTrackingId;
    private List<StatusEffectStackData> statusEffects = new List<StatusEffectStackData>();
    private int bonusStackCount;
    private CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams();

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);
        thisInstTrackingId = ++trackingIdCounter;

        // Later, only the status ids of the copied stacks are compared. The bonus amount comes
        // from this integer, not from each stack's count.
        bonusStackCount = roomModifierData.GetParamInt();
        foreach (StatusEffectStackData data in roomModifierData.GetParamStatusEffects())
        {
            StatusEffectStackData effectStack = new StatusEffectStackData();
            effectStack.statusId = data.statusId;
            effectStack.count = data.count;

            statusEffects.Add(effectStack);
        }
    }

    public void OnStatusEffectAppliedModification(CharacterState affectedCharacter, string statusId, CharacterState.AddStatusEffectParams addStatusEffectParams, ICoreGameManagers coreGameManagers)
    {
        if (addStatusEffectParams.spawnEffect)
        {
            return;
        }

        // Ignore effects that came from room modifiers
        if (addStatusEffectParams.fromRoomModifier)
        {
            return;
        }

        CombatManager combatManager = coreGameManagers.GetCombatManager();
        // A status id that is listed twice queues two triggers, and so adds the bonus twice.
        foreach (StatusEffectStackData stack in statusEffects)
        {
            if (stack.statusId == statusId)
            {
                combatManager.QueueTrigger(affectedCharacter, CharacterTriggerData.Trigger.OnQueuedStatusEffectToAdd, null, true,
                    true,
                    new CharacterState.FireTriggersData() 
                    {
                        paramString = statusId, 
                        paramInt = bonusStackCount, 
                        paramInt2 = thisInstTrackingId 
                    });
            }
        }
    }

    public IEnumerator ApplyCharacterTriggerModification(CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData, ICoreGameManagers coreGameManagers)
    {
        if (trigger != CharacterTriggerData.Trigger.OnQueuedStatusEffectToAdd)
        {
            yield break;
        }

        if (fireTriggersData == null)
        {
            yield break;
        }

        if (fireTriggersData.paramInt2 != thisInstTrackingId)
        {
            yield break;
        }

        // The shared params object is reused on every call. Marking it fromRoomModifier is what
        // makes the applied handler return early for this addition.
        addStatusEffectParams.fromRoomModifier = true;
        affectedCharacter.AddStatusEffect(fireTriggersData.paramString, fireTriggersData.paramInt, addStatusEffectParams);
    }
}
