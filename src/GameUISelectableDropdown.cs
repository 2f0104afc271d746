using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A dropdown: clicking it chooses the next of its options (from the last back to the first) and
/// tells the listeners the index and label chosen.
/// </summary>
public class GameUISelectableDropdown : GameUISelectable
{
	[SerializeField]
	private TextMeshProUGUI label;

	private readonly List<string> options = new List<string>();
	private int index;

	public Signal<int, string> optionChosenSignal = new Signal<int, string>();

	public void SetOptions(List<string> newOptions)
	{
		options.Clear();
		options.AddRange(newOptions);
		SetIndex(0);
	}

	public void SetIndex(int newIndex)
	{
		index = newIndex;
		label.SetTextSafe(index >= 0 && index < options.Count ? options[index] : string.Empty);
	}

	public void SetLabelActive(bool active)
	{
		label.gameObject.SetActive(active);
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (options.Count == 0 || triggeredUI == null || !triggeredUI.IsGameUIComponent(this) || !IsInteractable() || !InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			return false;
		}
		SetIndex((index + 1) % options.Count);
		optionChosenSignal.Dispatch(index, options[index]);
		return true;
	}
}
