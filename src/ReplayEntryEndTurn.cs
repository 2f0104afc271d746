/*
 * Marker entry with no fields; only its EndTurn type is recorded.
 */
using System;

[Serializable]
public sealed class ReplayEntryEndTurn : ReplayEntry
{
	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.EndTurn;
	}
}
