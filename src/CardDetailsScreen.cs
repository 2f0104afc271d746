/*
 * ShowCard fills the title and description labels from a CardState. The description is built with
 * no extra context and with the save manager from allGameManagers when one is present. The screen
 * closes itself on the close button or on any close input.
 */
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// One card shown large, with its text, until the player closes it.
/// </summary>
public class CardDetailsScreen : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI titleLabel;

	[SerializeField]
	private TextMeshProUGUI descriptionLabel;

	[SerializeField]
	private GameUISelectableButton closeButton;

	public override ScreenName GetScreenName()
	{
		return ScreenName.CardDetails;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.AboveHud;
	}

	public void ShowCard(CardState cardState)
	{
		titleLabel.SetTextSafe(cardState.GetTitle());
		// allGameManagers may be null, in which case GetCardText receives a null save manager.
		descriptionLabel.SetTextSafe(cardState.GetCardText(null, allGameManagers?.GetSaveManager()));
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Input that neither triggers the close button nor counts as a close input returns false
		// and is left unhandled.
		if (!closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) && !InputHelper.IsCloseInput(triggeredMappingID))
		{
			return false;
		}
		Close();
		return true;
	}
}
