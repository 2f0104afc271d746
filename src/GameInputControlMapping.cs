using LansaLix;

/// <summary>
/// A control of this game, as the framework's input mapping. The game's ids follow the core ones;
/// pointing at a component is the core's select.
/// </summary>
public sealed class GameInputControlMapping : CoreInputControlMapping
{
	private const uint FirstGameId = 1000;

	public new enum InputControlId : uint
	{
		ToggleAudioMute = FirstGameId + (uint)InputManager.Controls.ToggleAudioMute
	}

	public GameInputControlMapping(InputManager.Controls control)
		: base(control == InputManager.Controls.PointerEnter ? (uint)CoreInputControlMapping.InputControlId.OldUI_Select : FirstGameId + (uint)control)
	{
	}
}
