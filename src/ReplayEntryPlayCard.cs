/*
 * Records a card play by the card's index, the room, team and spawn index it was aimed at, and a
 * one-byte hash of the card ID that a replay can compare.
 */
using System;

[Serializable]
public sealed class ReplayEntryPlayCard : ReplayEntry
{
	public int cardIndex;
	public int roomIndex;
	public Team.Type spawnTeam;
	public int spawnIndex;
	public byte cardDataIdHash;

	public ReplayEntryPlayCard(int cardIndex, int roomIndex, Team.Type spawnTeam, int spawnIndex, string cardDataId)
	{
		this.cardIndex = cardIndex;
		this.roomIndex = roomIndex;
		this.spawnTeam = spawnTeam;
		this.spawnIndex = spawnIndex;
		cardDataIdHash = ReplayManager.HashString(cardDataId);
	}

	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.PlayCard;
	}
}
