/*
 * Describes a challenge's results: its id, its share code, and for each battle index either a
 * count or a list of the players tied to that battle. Entries are read through getters. Only the
 * players' display names can be changed after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ChallengeResultsData
{
	[Serializable]
	public sealed class BattleEndCount
	{
		[SerializeField]
		private int count;

		[SerializeField]
		private int battleIndex;

		public int GetCount()
		{
			return count;
		}

		public int GetBattleIndex()
		{
			return battleIndex;
		}
	}

	[Serializable]
	public sealed class BattleEndNames
	{
		[SerializeField]
		private List<BattleEndPlayer> players;

		[SerializeField]
		private int battleIndex;

		public List<BattleEndPlayer> GetPlayers()
		{
			return players;
		}

		public int GetBattleIndex()
		{
			return battleIndex;
		}

		/// <summary>
		/// Leaves everything unchanged when players is null or no player has the id. With duplicate
		/// ids, List.Find updates only the first match.
		/// </summary>
		public void SetPlatformUserDisplayName(string platformUserId, string name)
		{
			if (players != null)
			{
				BattleEndPlayer battleEndPlayer = players.Find((BattleEndPlayer x) => x.platformUserId == platformUserId);
				if (battleEndPlayer != null)
				{
					battleEndPlayer.platformUserDisplayName = name;
				}
			}
		}
	}

	[Serializable]
	public class BattleEndPlayer
	{
		/// <summary>
		/// Both strings default to empty rather than null.
		/// </summary>
		public string platformUserId = "";

		public string platformUserDisplayName = "";
	}

	[SerializeField]
	private string challengeId;

	[SerializeField]
	private string shareCode;

	[SerializeField]
	private BattleEndNames[] battleEndList;

	[SerializeField]
	private BattleEndCount[] battleEndCount;

	public string GetID()
	{
		return challengeId;
	}

	public string GetShareCode()
	{
		return shareCode;
	}

	public BattleEndNames[] GetBattleEndNames()
	{
		return battleEndList;
	}

	public BattleEndCount[] GetBattleEndCount()
	{
		return battleEndCount;
	}
}
