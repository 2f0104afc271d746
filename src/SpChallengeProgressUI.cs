using TMPro;
using UnityEngine;

/// <summary>
/// How many special challenges the player has completed.
/// </summary>
public class SpChallengeProgressUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI completedLabel;

	public void Initialize(MetagameSaveData metagameSave)
	{
		completedLabel.SetTextSafe(metagameSave.GetCompletedSpChallengeCount().ToString());
	}
}
