/*
 * Records an ability use by position only: abilityRoomIndex and abilitySpawnIndex say where the
 * ability came from, while roomIndex, spawnTeam and spawnPointIndex say where it was aimed; unlike
 * the card entries, it stores no ID hash.
 */
using System;

[Serializable]
public sealed class ReplayEntryPlayAbility : ReplayEntry
{
	public int abilityRoomIndex;
	public int abilitySpawnIndex;
	public int roomIndex;
	public Team.Type spawnTeam;
	public int spawnPointIndex;

	/// <summary>
	/// A spawn point index of -1 is the point outside the train.
	/// </summary>
	public ReplayEntryPlayAbility(int abilityRoomIndex, int abilitySpawnIndex, int roomIndex, Team.Type spawnTeam, int spawnPointIndex)
	{
		this.abilityRoomIndex = abilityRoomIndex;
		this.abilitySpawnIndex = abilitySpawnIndex;
		this.roomIndex = roomIndex;
		this.spawnTeam = spawnTeam;
		this.spawnPointIndex = spawnPointIndex;
	}

	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.PlayAbility;
	}
}
