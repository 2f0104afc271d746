using System;

/// <summary>
/// A player's published stats, as the stats service sends them (one JSON object per player).
/// </summary>
[Serializable]
public sealed class PlayerStats
{
	public string platformUserId;
	public string displayName;
	public int maxAscensionLevel;
	public int maxScore;
	public int winCount;
}
