/*
 * Shows a finished run's deck as a label of card titles, one per line, which Setup fills from the
 * run's aggregate data. Input handling then waits for either the close button or any close input.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The finished run's deck; closing it returns to the main menu.
/// </summary>
public class RunSummaryScreen : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI cardsLabel;

	[SerializeField]
	private GameUISelectableButton closeButton;

	public override ScreenName GetScreenName()
	{
		return ScreenName.RunSummary;
	}

	public void Setup(RunAggregateData runData)
	{
		List<string> titles = new List<string>();
		foreach (CardState card in runData.GetCards())
		{
			titles.Add(card.GetTitle());
		}
		// An empty deck leaves the label blank.
		cardsLabel.SetTextSafe(string.Join("\n", titles));
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Input that is neither returns false, so this screen does not handle it.
		if (!closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) && !InputHelper.IsCloseInput(triggeredMappingID))
		{
			return false;
		}
		screenManager.ReturnToMainMenu();
		return true;
	}
}
