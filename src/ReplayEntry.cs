using System;

/// <summary>
/// One action of the player, recorded so that a battle can be played again the same way.
/// </summary>
[Serializable]
public abstract class ReplayEntry
{
	public abstract ReplayEntryType GetEntryType();
}
