using LansaLix;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A button: TryTrigger is true, and its onClick listeners run, when the input is a click that
/// landed on this button while it can be used; it then plays its activated sound. There is no pad to rumble here.
/// </summary>
public class GameUISelectableButton : GameUISelectable
{
	/// <summary>
	/// Activated marks the chosen one of a group of buttons; Disabled can't be used.
	/// </summary>
	public enum State
	{
		Enabled,
		Activated,
		Disabled
	}

	public UnityEvent onClick = new UnityEvent();

	public void SetState(State newState)
	{
		interactable = newState != State.Disabled;
	}

	/// <summary>
	/// The locked-in-demo sign shows only on a build that is a demo; this one isn't.
	/// </summary>
	public void TrySetLockedInDemoIndicatorVisible(bool visible)
	{
	}

	public bool TryTrigger(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID, bool runHapticFeedback = true, bool playNavigationSounds = true)
	{
		if (triggeredUI == null || !triggeredUI.IsGameUIComponent(this) || !IsInteractable() || !InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			return false;
		}
		onClick.Invoke();
		if (playNavigationSounds)
		{
			SoundManager.PlayButtonActivatedSfxSignal.Dispatch(this);
		}
		return true;
	}
}
