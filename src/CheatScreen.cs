using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// The developers' cheat list: each cheat is a button, named after its label, in one of the
/// screen's groups; clicking it runs the cheat, and closes the screen unless the cheat says not to.
/// </summary>
public class CheatScreen : UIScreen, IProvider
{
	public enum LayoutGroup
	{
		Global,
		Metagame,
		Run,
		Battle,
	}

	[SerializeField]
	private GameUISelectableButton cheatButtonPrefab;

	private readonly List<(GameUISelectableButton button, Action action, bool dismissOnClick)> cheats = new List<(GameUISelectableButton, Action, bool)>();

	public override ScreenName GetScreenName()
	{
		return ScreenName.Cheat;
	}

	protected override void Start()
	{
		base.Start();
		DepInjector.AddProvider(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		DepInjector.Remove<CheatScreen>(this);
	}

	public void AddCheat(string label, string category, Action action, bool dismissOnClick, LayoutGroup group)
	{
		GameUISelectableButton button = Instantiate(cheatButtonPrefab, transform);
		button.name = label;
		button.gameObject.SetActive(true);
		cheats.Add((button, action, dismissOnClick));
	}

	/// <summary>
	/// Renames the cheat labelled oldLabel, if there is one.
	/// </summary>
	public void Relabel(string oldLabel, string newLabel)
	{
		foreach ((GameUISelectableButton button, Action _, bool _) in cheats)
		{
			if (button.name == oldLabel)
			{
				button.name = newLabel;
				return;
			}
		}
	}

	/// <summary>
	/// Opens the deck; the card the player picks there leaves the deck.
	/// </summary>
	public void OpenSaveManipulationDialog()
	{
		screenManager.ShowScreen(ScreenName.Deck, screen =>
		{
			DeckScreen deckScreen = (DeckScreen)screen;
			deckScreen.Setup(new DeckScreen.Params { showCancel = true, rewardSource = GrantableRewardData.Source.Cheat });
			deckScreen.AddDeckScreenCardStateChosenDelegate(cardState =>
			{
				if (cardState != null)
				{
					allGameManagers.GetSaveManager().RemoveCardFromDeck(cardState);
				}
			});
		});
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		foreach ((GameUISelectableButton button, Action action, bool dismissOnClick) in cheats)
		{
			if (button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				action();
				if (dismissOnClick)
				{
					Close();
				}
				return true;
			}
		}
		if (InputHelper.IsCloseInput(triggeredMappingID))
		{
			Close();
			return true;
		}
		return false;
	}
}
