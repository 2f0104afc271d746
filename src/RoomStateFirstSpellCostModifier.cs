/*
 * Applies modifiedCost only to a spell while no spell has been played this turn. For such spells
 * with a consume-remaining-energy cost, it reports the absolute value as the played cost.
 */
using UnityEngine;

public class RoomStateFirstSpellCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager)
    {
        int numSpellsPlayed = cardStatistics.GetNumCardsPlayedThisTurnOfType(CardType.Spell);

        // Once one spell has been played the count is 1, so every later spell that turn gets 0.
        if (cardState.GetCardType() == CardType.Spell && numSpellsPlayed == 0)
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
        if (cardState.IsConsumeRemainingEnergyCostType())
        {
            int numSpellsPlayed = cardStatistics.GetNumCardsPlayedThisTurnOfType(CardType.Spell);

            if (cardState.GetCardType() == CardType.Spell && numSpellsPlayed == 0)
            {
                return Mathf.Abs(modifiedCost);
            }
        }

        return 0;
    }
}
