using UnityEngine;

/// <summary>
/// Parents the tooltips that are on show.
/// </summary>
public sealed class TooltipManager : MonoBehaviour
{
	public void ClearTooltips()
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
}
