/*
 * Base for room cost modifiers. Initialize reads one integer into modifiedCost, and each subclass
 * decides when it applies, both to a card's cost and to the cost counted when a card is played.
 */
using UnityEngine;

public abstract class RoomStateCostModifierBase : RoomStateModifierBase, IRoomStateCostModifier
{
    protected int modifiedCost;

    public abstract int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager);
    public abstract int GetModifiedCardPlayedCost(CardState cardState, CardStatistics cardStatistics);

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        modifiedCost = roomModifierData.GetParamInt();
    }
}
