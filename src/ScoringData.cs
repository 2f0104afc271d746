using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The points a run earns: a fixed score per battle outcome, and points for the gold kept at the
/// end, weighted by the distance reached.
/// </summary>
[CreateAssetMenu(fileName = "ScoringData", menuName = "Hades/ScoringData", order = 2404)]
public sealed class ScoringData : GameData
{
	[Serializable]
	public sealed class EventScore
	{
		public ScoreEvent scoreEvent;
		public int score;
	}

	[SerializeField]
	private List<EventScore> eventScores = new List<EventScore>();

	[SerializeField]
	[Tooltip("Points per gold by distance reached; distances past the end use the last entry.")]
	private List<float> goldScoreFactorPerDistance = new List<float>();

	public int GetScoreForEvent(ScoreEvent scoreEvent)
	{
		foreach (EventScore eventScore in eventScores)
		{
			if (eventScore.scoreEvent == scoreEvent)
			{
				return eventScore.score;
			}
		}
		return 0;
	}

	public int GetScoreForGold(int gold, int distance)
	{
		if (goldScoreFactorPerDistance.Count == 0)
		{
			return 0;
		}
		int index = Mathf.Clamp(distance, 0, goldScoreFactorPerDistance.Count - 1);
		return Mathf.RoundToInt(gold * goldScoreFactorPerDistance[index]);
	}
}
