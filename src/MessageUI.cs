using TMPro;
using UnityEngine;

/// <summary>
/// A message across the battle, such as the start of the deployment phase.
/// </summary>
public class MessageUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI messageLabel;

	public void ShowMessage(string message)
	{
		messageLabel.SetTextSafe(message);
	}
}
