/*
 * Tests for relic effects that act on the run itself rather than in battle. Each test builds a
 * relic from inline JSON with RelicTestKit.Relic. Mutators go to RelicTestKit.StartRun, where the
 * run applies them as it begins. A collectable relic is instead passed to SaveManager.AddRelic
 * after the run has started. The test then reads the deck or a run setting from the save manager.
 * PickFirstChampionUpgrade clicks the first choice on the open champion upgrade screen and runs
 * frames so the click is handled before the next check.
 */
using System.Linq;
using Xunit;

/// <summary>
/// Relic effects that change the run outside battle: at the start of the run (the relics a run starts
/// with are its mutators) and when the relic is acquired.
/// </summary>
public class RelicEffectTestsRun
{
	[Fact]
	public void AddCardsStartOfRunAddsTheWholePoolAndUpgradesTheLastCard()
	{
		using TestGame game = new TestGame();
		// The pool holds two cards, and Sharpen is the upgrade named. The checks below expect
		// Shieldbearer once, and Sharpen on Insight, which is the last card of the pool.
		RelicTestKit.StartRun(game, RelicTestKit.Relic<MutatorData>("Mutator_Recruits", """
			{"effectClassName":"RelicEffectAddCardsStartOfRun","paramCardPool":{"cards":["Shieldbearer","Insight"]},"paramBool":true,"paramCardUpgradeData":"Sharpen"}
			"""));

		Assert.Equal(1, RelicTestKit.CountInDeck(game, "Shieldbearer"));
		// Single fails unless exactly one Insight is in the deck, so this line also checks that
		// the pool card was added once.
		CardState insight = game.Managers.GetSaveManager().GetDeckState().Single(card => card.GetAssetName() == "Insight");
		Assert.Contains(insight.GetCardStateModifiers().GetCardUpgrades(), upgrade => upgrade.GetAssetName() == "Sharpen");
	}

	[Fact]
	public void AddCardSetStartOfRunAddsEachCardOfTheSetAsOftenAsItHoldsIt()
	{
		using TestGame game = new TestGame();
		// One set entry with count 2, so the deck should end up holding two copies of Offering.
		RelicTestKit.StartRun(game, RelicTestKit.Relic<MutatorData>("Mutator_CardSet", """
			{"effectClassName":"RelicEffectAddCardSetStartOfRun","paramCardSetBuilder":{"entries":[{"card":"Offering","count":2,"showcase":true}]}}
			"""));

		Assert.Equal(2, RelicTestKit.CountInDeck(game, "Offering"));
	}

	[Fact]
	public void PurgeStarterDeckLeavesOnlyTheChampion()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game, RelicTestKit.Relic<MutatorData>("Mutator_Purge", """{"effectClassName":"RelicEffectPurgeStarterDeck"}"""));

		// Assert.All would also pass on an empty deck; the Assert.Single below makes sure exactly
		// one card, the champion, is left.
		Assert.All(game.Managers.GetSaveManager().GetDeckState(), card => Assert.True(card.IsChampionCard()));
		Assert.Single(game.Managers.GetSaveManager().GetDeckState());
	}

	[Fact]
	public void PurgeChampionTakesOnlyTheChampionOut()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game, RelicTestKit.Relic<MutatorData>("Mutator_NoChampion", """{"effectClassName":"RelicEffectPurgeChampion"}"""));

		Assert.DoesNotContain(game.Managers.GetSaveManager().GetDeckState(), card => card.IsChampionCard());
		// The rest of the starter deck stays, so the three copies of Torch must still be there.
		Assert.Equal(3, RelicTestKit.CountInDeck(game, "Torch"));
	}

	[Fact]
	public void PurgeStarterDeckMatchingFilterTakesOutTheCardsEitherFilterMatches()
	{
		using TestGame game = new TestGame();
		// The primary filter allows spells. The secondary allows monsters but excludes Footman and
		// Warden. A card matched by either filter is taken out, so only the two excluded names
		// should be left.
		RelicTestKit.StartRun(game, RelicTestKit.Relic<MutatorData>("Mutator_PurgeFilter", """
			{"effectClassName":"RelicEffectPurgeStarterDeckMatchingFilter","paramCardFilter":{"allowedCardTypes":["Spell"]},"paramCardFilterSecondary":{"excludedCards":["Footman","Warden"],"allowedCardTypes":["Monster"]}}
			"""));

		// Distinct and OrderBy reduce the deck to a sorted set of names. Assert.Equal then
		// compares it element by element, regardless of copy counts.
		Assert.Equal(new[] { "Footman", "Warden" }, game.Managers.GetSaveManager().GetDeckState().Select(card => card.GetAssetName()).Distinct().OrderBy(name => name));
	}

	[Fact]
	public void PurgeCardsRemovesCardsFromTheDeckWhenTheRelicIsAcquired()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game);
		// The size is read after the run has started, so the check measures only what the relic
		// removes.
		int deckSize = game.Managers.GetSaveManager().GetDeckState().Count;

		game.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_Purge", """{"effectClassName":"RelicEffectPurgeCards","paramInt":2}"""));

		// paramInt is 2, so a deck of 10 cards should drop to 8 once the relic is added.
		Assert.Equal(deckSize - 2, game.Managers.GetSaveManager().GetDeckState().Count);
	}

	[Fact]
	public void DisableUndoAndDisableRoomPreviewMutatorsTurnThoseOffForTheRun()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game,
			RelicTestKit.Relic<MutatorData>("Mutator_NoUndo", """{"effectClassName":"RelicEffectDisableUndo"}"""),
			RelicTestKit.Relic<MutatorData>("Mutator_NoPreview", """{"effectClassName":"RelicEffectDisableRoomPreview"}"""));

		// The save manager reports which mutator disabled undo; the test checks that mutator by
		// its asset name.
		Assert.Equal("Mutator_NoUndo", game.Managers.GetSaveManager().GetMutatorDisablingUndo().GetRelicData().name);
		Assert.False(game.Managers.GetSaveManager().GetBattlePreviewEnabled());
	}

	[Fact]
	public void ExtraChampionUpgradesLetsTheChampionUpgradeScreenOfferItsChoiceOnceMore()
	{
		using TestGame game = new TestGame();
		RelicTestKit.StartRun(game);
		// paramInt 1 gives one extra pick, so the upgrade screen should take two picks before it
		// closes.
		game.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_Banner", """{"effectClassName":"RelicEffectExtraChampionUpgrades","paramInt":1}"""));
		game.GrantBattleReward("Reward_ChampionUpgrade");

		PickFirstChampionUpgrade(game);
		// After the first pick the screen must still be open, because the extra upgrade is not yet
		// used.
		Assert.True(game.IsOpen(ScreenName.ChampionUpgrade));
		PickFirstChampionUpgrade(game);

		Assert.False(game.IsOpen(ScreenName.ChampionUpgrade));
	}

	private static void PickFirstChampionUpgrade(TestGame game)
	{
		// Single fails unless exactly one champion upgrade screen is open. Index 0 fails if the
		// screen offers no choices.
		UpgradeCardChoiceItem option = game.Session.OpenScreens().Single(screen => screen.GetScreenName() == ScreenName.ChampionUpgrade).GetComponentsInChildren<UpgradeCardChoiceItem>()[0];
		InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, option.SelectableUI);
		// Running FramesPerAction frames lets the click take effect before the caller checks which
		// screens are open.
		game.Session.RunFrames(GameSession.FramesPerAction);
	}
}
