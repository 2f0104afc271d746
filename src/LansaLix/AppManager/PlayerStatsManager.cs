using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.AppManager
{
	/// <summary>
	/// The published stats of the player's friends, for comparison. They come from the stats service; this
	/// machine has none, so the (empty) download counts as done at once and no avatar arrives.
	/// </summary>
	public sealed class PlayerStatsManager
	{
		public readonly Signal AllStatsDownloadedSignal = new Signal();
		public readonly Signal<PlayerStats> AvatarDownloaded = new Signal<PlayerStats>();

		public Texture2D cachedPlayerAvatar;

		public bool AllStatsDownloaded
		{
			get { return true; }
		}

		/// <summary>
		/// The friends' stats for the focused stat: none were downloaded.
		/// </summary>
		public List<PlayerStats> GetFriendsPlayerStats(PlayerStatFocus focus)
		{
			return new List<PlayerStats>();
		}

		/// <summary>
		/// Would send the finished run's results to the stats service and fetch the player's stats back.
		/// </summary>
		public void RefreshCurrentPlayerStats(RunAggregateData runData)
		{
			Log.Info(LogGroups.Stats, "No stats service: the player's published stats stay as they are");
		}

		/// <summary>
		/// Takes the next highlight from the pool of comparisons the run produced.
		/// </summary>
		public bool TryGetStatHighlight(RunAggregateData runData, List<IStatComparisonResult> highlights, out IStatComparisonResult highlight)
		{
			highlight = highlights != null && highlights.Count > 0 ? highlights[0] : null;
			return highlight != null;
		}
	}
}
