using TMPro;
using UnityEngine;

/// <summary>
/// A label that fits its text over several lines; the text goes to the label on its object.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class MultilineTextFitter : MonoBehaviour
{
	public void SetText(string text)
	{
		GetComponent<TextMeshProUGUI>().SetTextSafe(text);
	}
}
