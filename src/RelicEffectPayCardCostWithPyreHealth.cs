/*
 * Lets a card that cannot be afforded with ember be paid for in pyre health instead, at a
 * configured number of health points per ember of cost. The test step decides eligibility. The
 * apply step recomputes the card's cost, subtracts the scaled amount from tower health and queues
 * an OnHit trigger on the pyre heart with that amount.
 */
using LansaLix.Logging;

public sealed class RelicEffectPayCardCostWithPyreHealth : RelicEffectBase, IPayCardCostWithoutEmberRelicEffect
{
    /// <summary>
    /// Set from ParamInt at initialization; the test step logs an error and refuses while it is
    /// zero or negative.
    /// </summary>
    private int healthCostScale = 0;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamInt)]
                = new PropDescription("Health for Energy Cost Scale", "e.g. Scale=3 means if it costs 1 Ember, it takes 3 Pyre Health")
        };
    }
    
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        healthCostScale = relicEffectData.GetParamInt();
    }

    /// <summary>
    /// Eligible only when the scale is positive, the card is not currently affordable, and its cost
    /// type does not consume remaining energy.
    /// </summary>
    public bool TestRelicEffectPayCardCostWithoutEmber(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        if (healthCostScale <= 0)
        {
            Log.Error(LogGroups.Engine, $"[RelicEffectPayCardCostWithPyreHealth] Expect a scaling value data setting > 0");
            return false;
        }

        if (isCurrentlyAffordable)
        {
            return false;
        }

        if (cardToPlay.IsConsumeRemainingEnergyCostType())
        {
            return false;
        }

        return true;
    }

    public void ApplyRelicEffectPayCardCostWithoutEmber(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        CardStatistics cardStats = coreGameManagers.GetCardStatistics();
        MonsterManager monsterManager = coreGameManagers.GetMonsterManager();
        RelicManager relicManager = coreGameManagers.GetRelicManager();
        PlayerManager playerManager = coreGameManagers.GetPlayerManager();
        int cost = cardToPlay.GetCost(cardStats, monsterManager, relicManager, roomState);
        
        // For example, a scale of 3 and a cost of 2 give 6, passed to AdjustTowerHP as -6 and to
        // the OnHit trigger as paramInt 6.
        int health = healthCostScale * cost;      
        playerManager.AdjustTowerHP(-health);
        
        CharacterState heart = coreGameManagers.GetRoomManager().GetPyreRoom().GetPyreHeart();
        coreGameManagers.GetCombatManager().QueueTrigger(heart, CharacterTriggerData.Trigger.OnHit, null, true, true, new CharacterState.FireTriggersData { paramInt = health, paramInt2 = 0 });
    }

}
