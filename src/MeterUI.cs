using TMPro;
using UnityEngine;

/// <summary>
/// A meter: a bar filled to a share, with a text over it.
/// </summary>
public class MeterUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI valueLabel;

	/// <summary>
	/// "value/total", the bar filled by that share (full for a total of 0).
	/// </summary>
	public void ShowValueOutOfTotal(int value, int total)
	{
		ShowContent(total > 0 ? Mathf.Clamp01((float)value / total) : 1f, $"{value}/{total}");
	}

	public void ShowContent(float fillAmount, string text)
	{
		valueLabel.SetTextSafe(text);
	}
}
