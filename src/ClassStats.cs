/*
 * Per-clan record of wins, best ascension, best score and endless battles.
 */
using System;

[Serializable]
public sealed class ClassStats
{
	public string classId;
	public int winCount;
	public int maxAscensionLevel;
	public int maxScore;
	public int endlessBattlesWon;
}
