/*
 * Ends runs both ways through TestGame. Setting pyre health to zero through the player manager and
 * letting frames pass reaches the game over screen and clears the class run, and the back button
 * returns to the main menu. Playing the last battle with a Torch-only deck until the game screen
 * closes adds one class win. The third test reads the distance counter from the game over screen's
 * "look" output.
 */
using System.Linq;
using Xunit;

public class GameOverTests
{
	[Fact]
	public void ThePyreAtZeroHealthEndsTheRunOnTheGameOverScreenAndBackToTheMenu()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();
		SaveManager save = game.Managers.GetSaveManager();

		// Adjusting by minus the current health brings the pyre to exactly zero.
		game.Managers.GetCoreManagers().GetPlayerManager().AdjustTowerHP(-save.GetTowerHP(), true);
		// The game over screen appears only after frames have run, not within the health change.
		game.Do("wait 60");

		Assert.True(game.IsOpen(ScreenName.GameOver), game.Output);
		Assert.False(game.IsOpen(ScreenName.Game));
		Assert.False(save.HasRun(RunType.Class));

		game.Do("click backButton");
		game.DismissMessages();

		Assert.True(game.IsOpen(ScreenName.MainMenu), game.Output);
		Assert.False(game.IsOpen(ScreenName.GameOver));
	}

	[Fact]
	public void WinningTheLastBattleEndsTheRunInVictory()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		SaveManager save = game.Managers.GetSaveManager();
		save.AdvanceToNextDistance();
		game.KeepInDeck("Torch");
		game.EnterBattle();
		game.DeployChampion();
		// At most 20 turns; each turn plays every card in hand, then ends the turn.
		for (int turn = 0; turn < 20 && game.IsOpen(ScreenName.Game); turn++)
		{
			foreach (string card in game.Hand())
			{
				game.Do("click " + card);
			}
			game.EndTurn();
		}
		// A champion upgrade screen may follow the win and is declined up to five times.
		for (int i = 0; i < 5 && game.IsOpen(ScreenName.ChampionUpgrade); i++)
		{
			game.Do("click noUpgradesButton");
		}

		// The message lists pyre health and the open screens to show where the run stopped.
		Assert.True(game.IsOpen(ScreenName.GameOver), $"pyre {save.GetTowerHP()}, open: {string.Join(",", game.Session.OpenScreens().Select(screen => screen.GetScreenName()))}");
		Assert.Equal(1, save.GetClassWinCount("class-hearthkin"));
	}

	[Fact]
	public void TheGameOverScreenCountsEveryDistanceOfARunWithoutATrueFinalBoss()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		SaveManager save = game.Managers.GetSaveManager();
		save.AdvanceToNextDistance();
		game.EnterBattle();
		int runLength = save.GetRunLengthWithoutTrueFinalBoss();

		game.Managers.GetCoreManagers().GetPlayerManager().AdjustTowerHP(-save.GetTowerHP(), true);
		game.Do("wait 60", "look");

		// The run advanced one distance, so the screen shows 1 over the run length that leaves out
		// the true final boss.
		Assert.Contains($"Distance 1/{runLength}", game.Output);
	}
}
