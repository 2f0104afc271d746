using TMPro;

/// <summary>
/// Sets a label's text; a missing label (a view without it) is left alone.
/// </summary>
public static class TextMeshProHelper
{
	public static void SetTextSafe(this TMP_Text label, string text)
	{
		if (label != null)
		{
			label.SetText(text ?? string.Empty);
		}
	}

	public static void SetLocKey(this TMP_Text label, string key)
	{
		SetTextSafe(label, string.IsNullOrEmpty(key) ? string.Empty : key.Localize());
	}
}
