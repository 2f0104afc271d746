using UnityEngine;

/// <summary>
/// A button that keeps an on/off state; the screen flips it when the button is triggered.
/// </summary>
public class GameUISelectableToggle : GameUISelectableButton
{
	[SerializeField]
	private GameObject onIndicator;

	private bool on;

	public bool isOn
	{
		get
		{
			return on;
		}
		set
		{
			on = value;
			onIndicator.SetActive(value);
		}
	}

	/// <summary>
	/// Flips the state and returns the new one.
	/// </summary>
	public bool Toggle()
	{
		isOn = !isOn;
		return isOn;
	}
}
