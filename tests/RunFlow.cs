using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// What the player does again and again in a run: reading the tutorial's messages away, starting a
/// run from the main menu, going into the battle of the map, ending turns.
/// </summary>
public static class RunFlow
{
	/// <summary>
	/// Clicks the open messages away (a message with buttons by its first one) until none has come
	/// up for a while: the tutorial shows them as the game reaches them.
	/// </summary>
	public static void DismissMessages(this TestGame game)
	{
		for (int i = 0, quiet = 0; i < 40 && quiet < 3; i++)
		{
			if (game.IsOpen(ScreenName.Dialog) || game.IsOpen(ScreenName.CharacterDialogue))
			{
				quiet = 0;
				if (!game.Session.Click("button1"))
				{
					game.Do("press Clicked");
				}
			}
			else
			{
				quiet++;
				game.Session.RunFrames(30);
			}
		}
	}

	/// <summary>
	/// A Class run with the first unlocked clan, from the main menu's start button (clicked again when
	/// a story message opening at that moment took the click).
	/// </summary>
	public static void StartRun(this TestGame game)
	{
		for (int i = 0; i < 6 && !game.IsOpen(ScreenName.Map); i++)
		{
			game.DismissMessages();
			if (game.Session.Click("startButton"))
			{
				game.Session.RunFrames(GameSession.FramesPerAction);
			}
			else
			{
				game.Do("click startRunButton");
			}
		}
		Assert.True(game.IsOpen(ScreenName.Map), game.Output);
	}

	/// <summary>
	/// From the map through the battle intro into the battle, up to the deployment turn.
	/// </summary>
	public static void EnterBattle(this TestGame game)
	{
		game.Do("click fightButton");
		game.DismissMessages();
		game.Do("click fightButton");
		game.WaitForThePlayersTurn();
		Assert.True(game.IsOpen(ScreenName.Game), game.Output);
	}

	public static void EndTurn(this TestGame game)
	{
		game.Do("click endTurnButton");
		game.WaitForThePlayersTurn();
	}

	public static void EndTurnsUntilTheBattleIsOver(this TestGame game)
	{
		for (int turn = 0; turn < 15 && game.IsOpen(ScreenName.Game); turn++)
		{
			game.EndTurn();
		}
	}

	/// <summary>
	/// Until the player's hand is drawn and the messages that come with it are read, or the battle
	/// is over.
	/// </summary>
	public static void WaitForThePlayersTurn(this TestGame game)
	{
		CombatManager combat = game.Managers.GetCombatManager();
		for (int i = 0; i < 40; i++)
		{
			if (!game.IsOpen(ScreenName.Game) || (combat.GetCombatPhase() == CombatManager.Phase.MonsterTurn && combat.HaveCardsBeenDrawnForCurrentTurn()))
			{
				game.DismissMessages();
				return;
			}
			if (game.IsOpen(ScreenName.Dialog))
			{
				game.DismissMessages();
			}
			game.Session.RunFrames(30);
		}
	}

	/// <summary>
	/// Leaves only the champion and the named cards in the run's deck, so that the hands are known.
	/// </summary>
	public static void KeepInDeck(this TestGame game, params string[] cards)
	{
		SaveManager save = game.Managers.GetSaveManager();
		foreach (CardState card in save.GetDeckState().ToList())
		{
			if (!card.IsChampionCard() && !cards.Contains(card.GetAssetName()))
			{
				save.RemoveCardFromDeck(card);
			}
		}
	}

	/// <summary>
	/// Deploys the champion, the only card of the deployment turn's hand, into the front room.
	/// </summary>
	public static void DeployChampion(this TestGame game)
	{
		for (int i = 0; i < 10 && game.Hand().Count == 0; i++)
		{
			game.Session.RunFrames(30);
		}
		string champion = Assert.Single(game.Hand());
		game.Do("click " + champion);
		game.DismissMessages();
		Assert.Empty(game.Hand());
	}

	/// <summary>
	/// Gives the named reward as a won battle gives it (GameScreen), and lets the screen it opens come up.
	/// </summary>
	public static void GrantBattleReward(this TestGame game, string rewardName)
	{
		game.GrantBattleReward(game.Managers.GetAllGameData().FindGrantableRewardData(rewardName));
	}

	public static void GrantBattleReward(this TestGame game, GrantableRewardData reward, int index = 0)
	{
		reward.SetSaveManager(game.Managers.GetSaveManager());
		reward.GrantReward(new GrantableRewardData.GrantParams
		{
			coreGameManagers = game.Managers.GetCoreManagers(),
			systemManagers = game.Managers.GetSystemManagers(),
			source = GrantableRewardData.Source.Battle,
			correspondingReward = new RewardState(reward, new RewardState.Location(0, 0, index))
		});
		game.Do("wait 60");
	}

	public static List<string> Hand(this TestGame game)
	{
		return game.Managers.GetCardManager().GetHand().Select(card => card.GetAssetName()).ToList();
	}

	public static List<CharacterState> Heroes(this TestGame game)
	{
		return game.Managers.GetHeroManager().GetCharactersReadOnly().Where(hero => hero.IsAlive).ToList();
	}
}
