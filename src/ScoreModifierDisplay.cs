using TMPro;
using UnityEngine;

/// <summary>
/// One entry of the game-over score: the points it adds, shown once it appears.
/// </summary>
public class ScoreModifierDisplay : MonoBehaviour
{
	/// <summary>
	/// Points an entry adds to the running score.
	/// </summary>
	public class Data
	{
		public int points;

		public float ApplyTo(float score)
		{
			return score + points;
		}
	}

	[SerializeField]
	private TextMeshProUGUI pointsLabel;

	public Data ScoreModifierData { get; private set; }

	/// <summary>
	/// Null for an entry that adds nothing; the points show once the entry appears.
	/// </summary>
	public void SetScoreModifierData(Data data)
	{
		ScoreModifierData = data;
		pointsLabel.SetTextSafe(string.Empty);
	}

	public void Appear()
	{
		pointsLabel.SetTextSafe(ScoreModifierData != null ? $"+{ScoreModifierData.points}" : string.Empty);
	}

	public void Reset()
	{
		pointsLabel.SetTextSafe(string.Empty);
	}
}
