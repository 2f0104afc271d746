/*
 * A serializable pair of ints: a streak's length and its bucket start level.
 */
using System;

[Serializable]
public sealed class WinStreak
{
	public int bucketStartLevel;
	public int length;
}
