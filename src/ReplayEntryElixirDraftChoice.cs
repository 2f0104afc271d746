/*
 * Records the picked elixir draft slot plus a one-byte hash of the card ID, letting a replay
 * confirm the same pick.
 */
using System;

[Serializable]
public sealed class ReplayEntryElixirDraftChoice : ReplayEntry
{
	public int choiceIndex;
	public byte cardDataIdHash;

	public ReplayEntryElixirDraftChoice(int choiceIndex, string cardDataId)
	{
		this.choiceIndex = choiceIndex;
		cardDataIdHash = ReplayManager.HashString(cardDataId);
	}

	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.ElixirDraftChoice;
	}
}
