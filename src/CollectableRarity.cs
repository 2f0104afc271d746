/*
 * Serializable rarity tiers numbered 0 to 4, with Unset set apart at -1.
 */
using System;

[Serializable]
public enum CollectableRarity {
	Common,
	Uncommon,
	Rare,
	Champion,
	Starter,
	Unset = -1
}
