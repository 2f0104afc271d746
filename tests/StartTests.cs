/*
 * Starts the game and checks it reaches the main menu with its main-scene managers initialized.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartReachesTheMainMenuWithEveryCoreManager()
	{
		using TestGame game = new TestGame();

		Assert.True(game.Managers.AreMainSceneOnlyManagersInitialized());
		Assert.True(game.IsOpen(ScreenName.MainMenu));
	}
}
