/*
 * Holds stats as serialized JSON strings and, once DeserializeDetails runs, as parsed PlayerStats,
 * skipping entries that parse to null; GetPlayerStats returns null before that.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public sealed class PlayerStatsArray
{
	[SerializeField]
	private string[] playerStatsJson;
	
	private PlayerStats[] playerStats;
	
	public PlayerStats[] GetPlayerStats()
	{
		return playerStats;
	}
	
	public void DeserializeDetails()
	{
		playerStats = new PlayerStats[0];
		foreach ( string details in playerStatsJson )
		{
			var data = JsonUtility.FromJson<PlayerStats>( details );
			if ( data != null )
			{
				playerStats = playerStats.Append(data).ToArray();
			}
		}
	}
}
