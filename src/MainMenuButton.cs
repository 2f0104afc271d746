using LansaLix;
using UnityEngine;

/// <summary>
/// A main menu button; a dialogue button also names the outpost slot whose dialogue it opens.
/// </summary>
[RequireComponent(typeof(GameUISelectableButton))]
public class MainMenuButton : MonoBehaviour
{
	[SerializeField]
	private DialogueSlotType slotType;

	[SerializeField]
	private GameObject lockedIndicator;

	private bool locked;

	public GameUISelectableButton Button => GetComponent<GameUISelectableButton>();

	public DialogueSlotType GetSlotType()
	{
		return slotType;
	}

	public bool IsLocked()
	{
		return locked;
	}

	public void SetLocked(bool setLocked)
	{
		locked = setLocked;
		lockedIndicator.SetActive(setLocked);
	}

	public RectTransform GetTutorialHighlightRect()
	{
		return GetComponent<RectTransform>();
	}

	public void ResetButton()
	{
		Button.SetState(GameUISelectableButton.State.Enabled);
	}
}
