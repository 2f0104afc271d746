/*
 * Records the picked champion upgrade slot plus a one-byte hash of the upgrade's ID, letting a
 * replay confirm the same upgrade.
 */
using System;

[Serializable]
public sealed class ReplayEntryChampionUpgradeChoice : ReplayEntry
{
	public int choiceIndex;
	public byte upgradeDataIdHash;

	public ReplayEntryChampionUpgradeChoice(int choiceIndex, string cardUpgradeDataId)
	{
		this.choiceIndex = choiceIndex;
		upgradeDataIdHash = ReplayManager.HashString(cardUpgradeDataId);
	}

	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.ChampionUpgradeChoice;
	}
}
