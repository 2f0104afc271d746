/*
 * Records the picked draft slot plus a one-byte hash of the card's ID, letting a replay confirm
 * the same card.
 */
using System;

[Serializable]
public sealed class ReplayEntryCardDraftChoice : ReplayEntry
{
	public int choiceIndex;
	public byte cardDataIdHash;

	public ReplayEntryCardDraftChoice(int choiceIndex, string cardDataId)
	{
		this.choiceIndex = choiceIndex;
		cardDataIdHash = ReplayManager.HashString(cardDataId);
	}

	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.CardDraftChoice;
	}
}
