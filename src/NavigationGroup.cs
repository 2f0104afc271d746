using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The selectables under its object that pad navigation moves between.
/// </summary>
public class NavigationGroup : MonoBehaviour
{
	private readonly List<GameUISelectable> selectables = new List<GameUISelectable>();

	/// <summary>
	/// Finds the selectables again, after some were shown, hidden or made.
	/// </summary>
	public void RefreshNavigation()
	{
		selectables.Clear();
		foreach (GameUISelectable selectable in GetComponentsInChildren<GameUISelectable>())
		{
			if (selectable.IsInteractable())
			{
				selectables.Add(selectable);
			}
		}
	}
}
