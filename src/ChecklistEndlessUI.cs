using TMPro;
using UnityEngine;

/// <summary>
/// The most battles won in one endless run.
/// </summary>
public class ChecklistEndlessUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI battlesWonLabel;

	public void Set(int maxEndlessBattlesWon)
	{
		battlesWonLabel.SetTextSafe(maxEndlessBattlesWon.ToString());
	}
}
