/// <summary>
/// Device kinds InputManager tracks; None is its previous mode before any change.
/// </summary>
public enum InputDeviceType
{
	None,
	Mouse,
	Keyboard,
	Controller
}
