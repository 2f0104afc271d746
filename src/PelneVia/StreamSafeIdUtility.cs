using UnityEngine;

namespace PelneVia
{
	/// <summary>
	/// Stands a player's id in for their name in streamer mode: the same id always gives the same name
	/// and colour, and neither reveals the real name.
	/// </summary>
	public static class StreamSafeIdUtility
	{
		public static string GetStreamSafeName(string playerId)
		{
			return $"Player {GetHash(playerId) % 10000:D4}";
		}

		public static Color GetColor(string playerId)
		{
			return Color.HSVToRGB((GetHash(playerId) % 360) / 360f, 0.6f, 0.9f);
		}

		private static uint GetHash(string playerId)
		{
			uint hash = 2166136261;
			foreach (char c in playerId ?? string.Empty)
			{
				hash = (hash ^ c) * 16777619;
			}
			return hash;
		}
	}
}
