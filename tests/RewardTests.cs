/*
 * Tests for what the player is given after winning a battle and at map reward nodes. The first
 * test plays a whole battle through TestGame. It then walks through the battle's card, the
 * three-card draft, the champion upgrade and the move to the next map distance, in the order the
 * screens appear. The second test clicks a reward node twice and expects only one item to be
 * gained.
 */
using System.Linq;
using Xunit;

public class RewardTests
{
	[Fact]
	public void WinningABattleGrantsItsCardADraftedCardAndAChampionUpgradeThenTheMapMovesOn()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();
		game.DeployChampion();
		game.EndTurnsUntilTheBattleIsOver();
		SaveManager save = game.Managers.GetSaveManager();
		// Single also requires exactly one battle record. On failure, the message shows the pyre's
		// HP, the number of records and the open screens.
		Assert.True(save.GetBattleRecords().Single().WonBattle(), $"pyre {save.GetTowerHP()}, {save.GetBattleRecords().Count} records, open: {string.Join(",", game.Session.OpenScreens().Select(screen => screen.GetScreenName()))}");
		Assert.Contains(save.GetDeckState(), card => card.GetAssetName() == "Insight");
		CardUI[] offered = game.Session.OpenScreens().Single(screen => screen.GetScreenName() == ScreenName.Draft).GetComponentsInChildren<CardUI>();
		Assert.Equal(3, offered.Length);
		// Copies are counted before the click, so the check holds whether or not the deck already
		// held that card.
		int copies = RelicTestKit.CountInDeck(game, offered[0].name);
		game.Do("click " + offered[0].name);
		Assert.Equal(copies + 1, RelicTestKit.CountInDeck(game, offered[0].name));
		Assert.False(game.IsOpen(ScreenName.Draft));
		// Picking a draft card closes the draft and opens the champion upgrade. The map stays
		// closed until that upgrade is chosen.
		Assert.True(game.IsOpen(ScreenName.ChampionUpgrade), game.Output);
		Assert.False(game.IsOpen(ScreenName.Map));

		UpgradeCardChoiceItem option = game.Session.OpenScreens().Single(screen => screen.GetScreenName() == ScreenName.ChampionUpgrade).GetComponentsInChildren<UpgradeCardChoiceItem>()[0];
		InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, option.SelectableUI);
		game.Session.RunFrames(GameSession.FramesPerAction);

		CardState champion = save.GetDeckState().Single(card => card.IsChampionCard());
		// Champion upgrade names are expected to start with "Warden_".
		Assert.Contains(champion.GetCardStateModifiers().GetCardUpgrades(), upgrade => upgrade.GetAssetName().StartsWith("Warden_"));
		Assert.False(game.IsOpen(ScreenName.ChampionUpgrade));
		Assert.True(game.IsOpen(ScreenName.Map));
		// Once the upgrade is chosen, the map is open and the run has moved from distance 0 to 1.
		Assert.Equal(1, save.GetCurrentDistance());
	}

	[Fact]
	public void AMapRewardNodeGrantsItsRewardOnce()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		SaveManager save = game.Managers.GetSaveManager();
		RewardNodeData node = save.GetRunState().RewardsAtDistance(0, 0).First();
		// Relics and deck cards are summed so the check holds whatever kind of reward the node
		// gives.
		int owned = save.GetCollectedRelics().Count + save.GetDeckState().Count;

		// The node is clicked twice. After the first click it is gone, and the output logs that
		// the second click found nothing with that name.
		game.Do("click " + node.name, "click " + node.name);

		Assert.Equal(owned + 1, save.GetCollectedRelics().Count + save.GetDeckState().Count);
		Assert.Contains("? nothing to click named " + node.name, game.Output);
	}
}
