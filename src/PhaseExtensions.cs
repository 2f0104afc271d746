/*
 * Adds an extension method reporting whether a combat phase is one of the three phases counted as
 * hero movement.
 */
using TMPro;
using UnityEngine;

public static class PhaseExtensions
{
    public static bool IsHeroMovement(this CombatManager.Phase phase)
    {
        return phase == CombatManager.Phase.HeroTurn ||
            phase == CombatManager.Phase.PreCombat ||
            phase == CombatManager.Phase.BossActionPreCombat;
    }
}
