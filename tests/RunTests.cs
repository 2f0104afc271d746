/*
 * Starts a Class run from the main menu and checks the new save against the data it was built
 * from. It checks the deck contents, the starter upgrade on the main class's starters, gold, pyre
 * health, distance and sequence. It then checks that the fight button opens a battle intro naming
 * the current scenario's battle.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RunTests
{
	[Fact]
	public void StartingARunDealsTheStartingDeckAndOpensTheMapAtTheFirstBattle()
	{
		using TestGame game = new TestGame();

		game.StartRun();

		SaveManager save = game.Managers.GetSaveManager();
		List<string> deck = save.GetDeckState().Select(card => card.GetAssetName()).ToList();
		// The expected deck is the main class's starters, its chosen champion and the subclass's
		// starters; both lists are sorted first, so order is ignored but each duplicate still
		// counts.
		List<string> expected = new List<string>();
		expected.AddRange(save.GetMainClass().GetAllStarterCards().Select(card => card.name));
		expected.Add(save.GetMainClass().GetChampionCard(save.GetMainChampionIndex()).name);
		expected.AddRange(save.GetSubClass().GetAllStarterCards().Select(card => card.name));
		Assert.Equal(expected.OrderBy(name => name), deck.OrderBy(name => name));
		Assert.All(save.GetDeckState().Where(card => save.GetMainClass().GetAllStarterCards().Any(starter => starter.name == card.GetAssetName())),
			card => Assert.Contains(card.GetCardStateModifiers().GetCardUpgrades(), upgrade => upgrade.GetAssetName() == save.GetMainClass().GetStarterCardUpgrade().GetAssetKey()));
		Assert.Equal(save.GetBalanceData().GetStartingGold(), save.GetGold());
		Assert.Equal(save.GetMaxTowerHP(), save.GetTowerHP());
		Assert.Equal(0, save.GetCurrentDistance());
		Assert.Equal(SaveData.GameSequence.StartOfRun, save.GetGameSequence());

		game.Do("click fightButton");
		Assert.True(game.IsOpen(ScreenName.BattleIntro));
		Assert.Contains(save.GetCurrentScenarioData().GetBattleName(), game.Session.OpenScreens().First(screen => screen.GetScreenName() == ScreenName.BattleIntro).GetComponentsInChildren<TMPro.TMP_Text>().Select(label => label.text));
	}
}
