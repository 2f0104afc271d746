/*
 * Each test starts a run through RelicTestKit and may add a relic built from JSON. It then calls
 * GrantDraft, which takes the single card draft among the first distance's battle rewards, grants
 * it and asserts that the draft screen opened. The checks read gold, pyre health and the deck from
 * the save manager, or the offered cards from the draft screen's CardUI children.
 */
using System.Linq;
using Xunit;

/// <summary>
/// The card draft reward of the first battle, granted as the battle's rewards grant it, and the relic
/// effects that change what a draft offers or what skipping it costs.
/// </summary>
public class DraftTests
{
	[Fact]
	public void SkippingACardDraftPaysTheSkipGoldAndAddsNoCard()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game);
		SaveManager save = game.Managers.GetSaveManager();
		int gold = save.GetGold();
		int deckSize = save.GetDeckState().Count;

		GrantDraft(game);
		game.Do("click skipButton");

		// Expected gold is the gold before the draft plus the card draft amount from the balance
		// data's skip-gold table.
		Assert.Equal(gold + save.GetBalanceData().GetGoldForSkippingRewards().cardDraft, save.GetGold());
		Assert.Equal(deckSize, save.GetDeckState().Count);
		Assert.False(game.IsOpen(ScreenName.Draft));
	}

	[Fact]
	public void PaySkipCostWithPyreHealthMakesSkippingCostPyreHealthInsteadOfPayingGold()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game);
		SaveManager save = game.Managers.GetSaveManager();
		save.AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_PyreSkip", """{"effectClassName":"RelicEffectPaySkipCostWithPyreHealth"}"""));
		int gold = save.GetGold();
		int pyre = save.GetTowerHP();

		GrantDraft(game);
		game.Do("click skipButton");

		Assert.Equal(gold, save.GetGold());
		// Gold is unchanged and pyre health drops by a fixed 2 when the skip is paid this way.
		Assert.Equal(pyre - 2, save.GetTowerHP());
	}

	[Fact]
	public void OverrideCardDraftRarityOffersCardsOfThatRarityWhileThePoolHasThem()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game);
		game.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_Uncommon", """{"effectClassName":"RelicEffectOverrideCardDraftRarity","paramCardRarityType":"Uncommon"}"""));

		GrantDraft(game);

		// Only the first two offered cards are checked, sorted by name so their order on screen
		// does not matter.
		Assert.Equal(new[] { "Insight", "Shieldbearer" }, OfferedCards(game).Take(2).Select(card => card.GetCardState().GetAssetName()).OrderBy(name => name));
	}

	[Fact]
	public void AddBonusCardToCardDraftsAddsTheBonusCardWithThePickedCard()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game);
		game.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_Bonus", """{"effectClassName":"RelicEffectAddBonusCardToCardDrafts","paramCardPool":{"cards":["Quake"]},"paramBool":false}"""));

		// Counted before the draft because the deck may already hold Quakes; the pick must add
		// exactly one more.
		int quakes = RelicTestKit.CountInDeck(game, "Quake");

		GrantDraft(game);
		// The first offered card is picked by its object name.
		game.Do("click " + OfferedCards(game)[0].name);

		Assert.Equal(quakes + 1, RelicTestKit.CountInDeck(game, "Quake"));
	}

	private static void GrantDraft(TestGame game)
	{
		SaveManager save = game.Managers.GetSaveManager();
		// Single fails the test unless the first distance's rewards hold exactly one card draft.
		game.GrantBattleReward(save.GetRunData().GetDistanceData(0).GetBattleRewards(save, false, true).OfType<CardDraftRewardData>().Single(), 1);
		// The game's output is the failure message, showing what was open instead.
		Assert.True(game.IsOpen(ScreenName.Draft), game.Output);
	}

	private static CardUI[] OfferedCards(TestGame game)
	{
		return game.Session.OpenScreens().Single(screen => screen.GetScreenName() == ScreenName.Draft).GetComponentsInChildren<CardUI>();
	}
}
