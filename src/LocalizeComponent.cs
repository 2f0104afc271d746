using UnityEngine;

/// <summary>
/// Sits on a label and fits its font and layout to the current language before localized text goes in.
/// </summary>
public sealed class LocalizeComponent : MonoBehaviour
{
	public void UpdateFontAndLayout()
	{
		// Labels keep only their text on the engine stand-in: there is no font or layout to fit.
	}
}
