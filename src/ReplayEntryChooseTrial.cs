/*
 * Marker entry that records only its type, ChooseTrial, with no fields.
 */
using System;

[Serializable]
public sealed class ReplayEntryChooseTrial : ReplayEntry
{
	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.ChooseTrial;
	}
}
