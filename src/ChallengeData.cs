using System;
using System.Globalization;

public static class ChallengeData
{
	/// <summary>
	/// Daily challenges are keyed by their UTC day, so every player gets the same ID on the same
	/// day.
	/// </summary>
	public static string GenerateLatestDailyChallengeId()
	{
		return DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
	}
}
