/*
 * Marker entry with no fields; only its IndirectlyPlayCard type is recorded.
 */
using System;

[Serializable]
public sealed class ReplayEntryIndirectlyPlayCard : ReplayEntry
{
	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.IndirectlyPlayCard;
	}
}
