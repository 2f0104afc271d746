using System;
using System.Collections.Generic;

/// <summary>
/// Where the run's random streams stand, saved with the run so a loaded run draws the same numbers
/// it would have: the run's seed, the node the player is at, and one state per stream.
/// </summary>
[Serializable]
public sealed class RandomState
{
	public int seed;
	public int nodeIndex;
	public List<long> streamStates = new List<long>();

	public void Reset(int setSeed)
	{
		seed = setSeed;
		nodeIndex = 0;
		streamStates.Clear();
	}
}
