using TMPro;
using UnityEngine;

/// <summary>
/// The win streak the finished run extended; hidden until it grows.
/// </summary>
public class WinStreakIncreaseUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI streakLabel;

	public void Refresh(WinStreak winStreak)
	{
		gameObject.SetActive(true);
		streakLabel.SetTextSafe(winStreak != null ? winStreak.length.ToString() : string.Empty);
	}

	public void Clear()
	{
		streakLabel.SetTextSafe(string.Empty);
		gameObject.SetActive(false);
	}

	public void ResetAnimation()
	{
		transform.localScale = Vector3.one;
	}
}
