using LansaLix;
using UnityEngine;

/// <summary>
/// A part of a screen that can hold the focus on its own (a dialog, a page); it remembers which
/// selectable the focus goes to first.
/// </summary>
public class FocusableNavigationLayer : MonoBehaviour
{
	private IGameUIComponent defaultGameSelectable;

	/// <summary>
	/// Whether this layer holds the screen's focus; focusing it takes the focus from the other
	/// layers of its screen.
	/// </summary>
	public bool Focused { get; private set; }

	public void SetFocused(bool focused)
	{
		if (focused)
		{
			UIScreen screen = GetComponentInParent<UIScreen>();
			if (screen != null)
			{
				foreach (FocusableNavigationLayer layer in screen.GetComponentsInChildren<FocusableNavigationLayer>(true))
				{
					layer.Focused = false;
				}
			}
		}
		Focused = focused;
	}

	/// <summary>
	/// Closing a focused layer gives the focus back.
	/// </summary>
	public bool ApplyScreenInput(InputManager.Controls triggeredMappingID)
	{
		if (!Focused || !InputHelper.IsCloseInput(triggeredMappingID))
		{
			return false;
		}
		Focused = false;
		return true;
	}

	public void SetDefaultGameSelectable(IGameUIComponent selectable)
	{
		defaultGameSelectable = selectable;
	}

	public virtual IGameUIComponent GetDefaultGameSelectable()
	{
		return defaultGameSelectable;
	}
}
