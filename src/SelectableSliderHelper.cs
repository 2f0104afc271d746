using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A whole-number slider between a minimum and a maximum, stepped by its decrease and increase
/// buttons; it tells its listeners each new value.
/// </summary>
public class SelectableSliderHelper : MonoBehaviour
{
	[SerializeField]
	private GameUISelectableButton decreaseButton;

	[SerializeField]
	private GameUISelectableButton increaseButton;

	[SerializeField]
	private TextMeshProUGUI valueLabel;

	private int min;
	private int max;

	public Signal<int> ValueChangedSignal { get; } = new Signal<int>();

	public int Value { get; private set; }

	public void Set(int value, int setMin, int setMax)
	{
		min = setMin;
		max = setMax;
		Show(value);
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		int step;
		if (decreaseButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			step = -1;
		}
		else if (increaseButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			step = 1;
		}
		else
		{
			return false;
		}
		Show(Value + step);
		ValueChangedSignal.Dispatch(Value);
		return true;
	}

	private void Show(int value)
	{
		Value = Mathf.Clamp(value, min, max);
		valueLabel.SetTextSafe(Value.ToString());
	}
}
