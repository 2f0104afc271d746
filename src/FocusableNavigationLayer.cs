using LansaLix;
using UnityEngine;

/// <summary>
/// A part of a screen that can hold the focus on its own (a dialog, a page); it remembers which
/// selectable the focus goes to first.
/// </summary>
public class FocusableNavigationLayer : MonoBehaviour
{
	private IGameUIComponent defaultGameSelectable;

	public void SetDefaultGameSelectable(IGameUIComponent selectable)
	{
		defaultGameSelectable = selectable;
	}

	public virtual IGameUIComponent GetDefaultGameSelectable()
	{
		return defaultGameSelectable;
	}
}
