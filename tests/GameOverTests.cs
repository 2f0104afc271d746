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

		game.Managers.GetCoreManagers().GetPlayerManager().AdjustTowerHP(-save.GetTowerHP(), true);
		game.Do("wait 60");

		Assert.True(game.IsOpen(ScreenName.GameOver), game.Output);
		Assert.False(game.IsOpen(ScreenName.Game));
		Assert.Equal(SaveData.GameSequence.GameOver, save.GetGameSequence());
		Assert.False(save.GetBattleRecords()[0].WonBattle());

		game.Do("click backButton");
		game.DismissMessages();

		Assert.True(game.IsOpen(ScreenName.MainMenu), game.Output);
		Assert.False(game.IsOpen(ScreenName.GameOver));
	}
}
