using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The details of a challenge, by its id; closing returns to the main menu. There is no challenge
/// server here, so only what the game knows locally shows.
/// </summary>
public class ChallengeDetailsScreen : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI challengeLabel;

	[SerializeField]
	private GameUISelectableButton closeButton;

	public override ScreenName GetScreenName()
	{
		return ScreenName.ChallengeDetails;
	}

	public void FetchChallenge(RunType runType, string challengeId, bool forceRefresh, bool isPastChallenge, bool fromMainMenu, bool fromGameOver)
	{
		challengeLabel.SetTextSafe($"{runType} {challengeId}");
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) && !InputHelper.IsCloseInput(triggeredMappingID))
		{
			return false;
		}
		screenManager.ReturnToMainMenu();
		return true;
	}
}
