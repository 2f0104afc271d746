/*
 * Starts a run and opens the Peddler merchant from the map, reading the goods as "name: cost gold"
 * lines in the "look" output. OpenShopWithGold sets the gold to an exact amount before opening the
 * shop, so costs can be checked against known numbers. The tests buy or try to buy a good, then
 * check gold, deck, relics and whether Session.Click still accepts the good. Other tests check a
 * saved purchase after a restart and the merchant's stock at the next distance.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class MerchantTests
{
	[Fact]
	public void TheMapListsTheMerchantWhoseShopShowsItsGoodsAndCosts()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.Do("look");
		Assert.Contains("Merchant_Peddler", game.Output);

		game.Do("click Merchant_Peddler", "look");

		Assert.True(game.IsOpen(ScreenName.Merchant), game.Output);
		Assert.Contains("Reward_Merchant_Mend: 30 gold", game.Output);
		Assert.Contains("Reward_Merchant_PhoenixAsh: 999 gold", game.Output);
	}

	[Fact]
	public void ACardBoughtWithEnoughGoldJoinsTheDeckForItsCostAndLeavesTheShop()
	{
		using TestGame game = new TestGame();
		SaveManager save = OpenShopWithGold(game, 40);
		int deckSize = save.GetDeckState().Count;

		game.Do("click Reward_Merchant_Mend");

		// 40 held minus the 30 cost leaves 10.
		Assert.Equal(10, save.GetGold());
		Assert.Equal(deckSize + 1, save.GetDeckState().Count);
		Assert.Equal("Mend", save.GetDeckState().Last().GetAssetName());
		// The bought good no longer accepts a click.
		Assert.False(game.Session.Click("Reward_Merchant_Mend"));
	}

	[Fact]
	public void AGoodCostingMoreThanTheGoldHeldIsRefused()
	{
		using TestGame game = new TestGame();
		SaveManager save = OpenShopWithGold(game, 40);
		int deckSize = save.GetDeckState().Count;

		game.Do("click Reward_Merchant_PhoenixAsh");

		// 999 is more than the 40 held, so gold, deck and relics stay as they were and the good
		// can still be clicked.
		Assert.Equal(40, save.GetGold());
		Assert.Equal(deckSize, save.GetDeckState().Count);
		Assert.DoesNotContain(save.GetAllRelics(), relic => relic.GetRelicDataID() == "relic-phoenix-ash");
		Assert.True(game.Session.Click("Reward_Merchant_PhoenixAsh"));
	}

	[Fact]
	public void AfterARestartTheBoughtGoodIsGoneAndTheGoldKept()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OpenShopWithGold(first, 40);
		first.Do("click Reward_Merchant_Mend");
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		// Continues the saved run and reopens the same shop.
		second.Do("click startRunButton", "click continueButton", "click Merchant_Peddler", "look");

		Assert.Equal(10, second.Managers.GetSaveManager().GetGold());
		Assert.Contains("Reward_Merchant_PhoenixAsh: 999 gold", second.Output);
		// Only the unbought good is still listed.
		Assert.DoesNotContain("Reward_Merchant_Mend", second.Output);
	}

	[Fact]
	public void AGoodSoldOncePerVisitIsOnSaleAgainAtTheNextDistance()
	{
		using TestGame game = new TestGame();
		SaveManager save = OpenShopWithGold(game, 40);
		game.Do("click Reward_Merchant_Mend");

		save.AdvanceToNextDistance();

		// At distance 1 both goods are listed again, including the Mend bought at distance 0.
		Assert.Equal(new[] { "reward-merchant-mend", "reward-merchant-phoenix-ash" }, save.ActiveSaveData.GetMerchantGoods(new RewardState.Location(1, 0, 0)).Select(good => good.RewardDataId));
	}

	/// <summary>
	/// A run started from the menu, with its gold set, and the merchant of its first distance open.
	/// </summary>
	private static SaveManager OpenShopWithGold(TestGame game, int gold)
	{
		game.StartRun();
		SaveManager save = game.Managers.GetSaveManager();
		// Adjusts by the difference, e.g. 25 held and 40 wanted adds 15.
		save.AdjustGold(gold - save.GetGold());
		game.Do("click Merchant_Peddler");
		return save;
	}
}
