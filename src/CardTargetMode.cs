/*
 * Byte-sized flags for how a card chooses targets; All is zero, so it carries no bit.
 */
using System;

[Flags]
public enum CardTargetMode : byte {
	All = 0,
	SingleTarget = 1,
	Targetless = 2,
	Other = 4,
	NONE = 8
}
