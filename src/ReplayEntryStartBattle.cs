/*
 * Marker entry with no fields; only its StartBattle type is recorded.
 */
using System;

[Serializable]
public sealed class ReplayEntryStartBattle : ReplayEntry
{
	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.StartBattle;
	}
}
