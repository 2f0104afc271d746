/*
 * Shows one mastery frame type as a reward item, with the locked overlay shown while the save has
 * not unlocked that frame. ApplyScreenInput handles pointer enter and exit on this item's own
 * selectable only. Entering raises ItemHighlightedSignal and marks the item activated, and leaving
 * clears that mark.
 */
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The card frame that special challenges reward, locked until won; highlighting it shows it
/// activated.
/// </summary>
public class ChallengeCardMasteryRewardItemUI : MonoBehaviour
{
	[SerializeField]
	private GameUISelectableWithNavigation rewardSelectable;

	[SerializeField]
	private GameObject lockedRoot;

	[SerializeField]
	private TextMeshProUGUI textLabel;

	private bool activated;

	public Signal<ChallengeCardMasteryRewardItemUI> ItemHighlightedSignal { get; } = new Signal<ChallengeCardMasteryRewardItemUI>();

	public void Set(MasteryFrameType frameType, SaveManager saveManager, int index)
	{
		textLabel.SetTextSafe(frameType.ToString());
		// The overlay is visible exactly while the save has not unlocked this frame type.
		lockedRoot.SetActive(!saveManager.HasUnlockedMasteryFrameType(frameType));
	}

	public void SetActivated(bool setActivated)
	{
		activated = setActivated;
	}

	public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Input aimed at any other component is left unhandled and returns false.
		if (triggeredUI == null || !triggeredUI.IsGameUIComponent(rewardSelectable))
		{
			return false;
		}
		switch (triggeredMappingID)
		{
			case InputManager.Controls.PointerEnter:
				// Listeners get the signal before activated is set to true. Exit clears the flag
				// without raising any signal.
				ItemHighlightedSignal.Dispatch(this);
				SetActivated(true);
				return true;
			case InputManager.Controls.PointerExit:
				SetActivated(false);
				return true;
		}
		// Any other control on this selectable, such as a submit, is reported as not handled.
		return false;
	}
}
