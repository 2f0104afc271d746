/*
 * Holds one page of a challenge leaderboard in a form Unity's serializer fills from private
 * SerializeField fields, with read-only getters over them. Each LeaderEntry carries one run's
 * result. Its only setter, SetPlayerName, lets a display name be filled in after loading.
 * TargetPlayerInfo gives where one player sits, by page, rank and score.
 */
using System;
using PelneVia;
using UnityEngine;

[Serializable]
public sealed class ChallengeLeaderboardData
{
	[SerializeField]
	private string challengeId;

	[SerializeField]
	private LeaderEntry[] leaderboard;

	[SerializeField]
	private int pageCount;

	[SerializeField]
	private int currentPage;

	[SerializeField]
	private TargetPlayerInfo targetPlayer;

	[Serializable]
	public sealed class LeaderEntry : IStreamSafeDataGetter
	{
		[SerializeField]
		private string playerId;

		[SerializeField]
		private string friendlyName;

		[SerializeField]
		private string runId;

		[SerializeField]
		private bool victory;

		[SerializeField]
		private int rank;

		[SerializeField]
		private int score;

		/// <summary>
		/// Stored in seconds and converted by GetRunTime, so 90.5 becomes a TimeSpan of 1 minute
		/// 30.5 seconds.
		/// </summary>
		[SerializeField]
		private double runTime;

		[SerializeField]
		private int numBattleRestarts;

		[SerializeField]
		private int numUndos;

		public SaveManager SaveManager { get; set; }

		public string GetPlayerId()
		{
			return playerId;
		}

		public string GetRunId()
		{
			return runId;
		}

		public bool GetVictory()
		{
			return victory;
		}

		public int GetRank()
		{
			return rank;
		}

		public int GetScore()
		{
			return score;
		}

		public TimeSpan GetRunTime()
		{
			return TimeSpan.FromSeconds(runTime);
		}

		public int GetNumBattleRestarts()
		{
			return numBattleRestarts;
		}

		public int GetNumUndos()
		{
			return numUndos;
		}

		/// <summary>
		/// A run counts as clean only when both counters are zero; a single undo alone makes it
		/// false.
		/// </summary>
		public bool IsClean()
		{
			return numBattleRestarts == 0 && numUndos == 0;
		}

		/// <summary>
		/// In streamer mode the name is derived from playerId, so friendlyName is not shown,
		/// including a name set through SetPlayerName.
		/// </summary>
		public string GetPlayerName(bool isStreamerMode)
		{
			if (isStreamerMode)
			{
				return StreamSafeIdUtility.GetStreamSafeName(playerId);
			}
			return friendlyName;
		}

		public void SetPlayerName(string name)
		{
			friendlyName = name;
		}

		public Color GetPlayerColor()
		{
			return StreamSafeIdUtility.GetColor(playerId);
		}
	}

	[Serializable]
	public sealed class TargetPlayerInfo
	{
		public int page;

		public int rank;

		public int score;
	}

	/// <summary>
	/// Serializes the whole page to JSON, including the entries and the target player.
	/// </summary>
	public override string ToString()
	{
		return JsonUtility.ToJson(this);
	}

	public string GetID()
	{
		return challengeId;
	}

	public LeaderEntry[] GetLeaderboardEntries()
	{
		return leaderboard;
	}

	public int GetTotalPageCount()
	{
		return pageCount;
	}

	public int GetCurrentPage()
	{
		return currentPage;
	}

	public TargetPlayerInfo GetTargetPlayerInfo()
	{
		return targetPlayer;
	}
}
