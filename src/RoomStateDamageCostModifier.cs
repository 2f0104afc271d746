/*
 * Applies modifiedCost only to damage cards and returns 0 for all others. For damage cards whose
 * cost type consumes remaining energy, the played cost is its absolute value, so -1 yields 1.
 */
using UnityEngine;

public class RoomStateDamageCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager)
    {
        if (cardState.GetIsDamageCard())
        {
            return modifiedCost;
        }
        else
        {
            return 0;
        }
    }

    public override int GetModifiedCardPlayedCost(CardState cardState, CardStatistics cardStatistics)
    {
        if (cardState.IsConsumeRemainingEnergyCostType() && cardState.GetIsDamageCard())
        {
            return Mathf.Abs(modifiedCost);
        }
        else
        {
            return 0;
        }
    }
}
