/*
 * Serializable, int-backed card trigger events; each value is written out, 0 to 13, so reordering
 * members would not change the stored numbers.
 */
using System;

[Serializable]
public enum CardTriggerType:int {
	OnCast = 0,
	OnKill = 1,
	OnDiscard = 2,
	OnMonsterDeath = 3,
	OnAnyMonsterDeathOnFloor = 4,
	OnAnyHeroDeathOnFloor = 5,
	OnHealed = 6,
	OnPlayerDamageTaken = 7,
	OnAnyUnitDeathOnFloor = 8,
	OnTreasure = 9,
	OnUnplayedNegative = 10,
	OnFeed = 11,
	OnExhausted = 12,
	OnUnplayedPositive = 13
}
