/*
 * Platform flags, one bit each so they can be combined; None is zero and has no bit.
 */
using System;

[Flags]
public enum FmvPlatformEncoding
{
	None = 0,
	PC = 1,
	SteamDeck = 2,
	XboxSeries = 4,
	PS5 = 8,
	Switch = 16
}
