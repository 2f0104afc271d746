using LansaLix;

/// <summary>
/// Which controls count as a click and which as closing a screen.
/// </summary>
public static class InputHelper
{
	public static bool IsClickInput(InputManager.Controls control, CoreInputControlMapping mapping)
	{
		return control == InputManager.Controls.Clicked;
	}

	public static bool IsCloseInput(this InputManager.Controls control)
	{
		return control == InputManager.Controls.Cancel || control == InputManager.Controls.Close || control == InputManager.Controls.Escape;
	}
}
