/*
 * Checks the Ink story events on the map. It covers what the PyreShrine event shows, how its
 * choices read run state, grant rewards and are remembered, and how a follow-up waits for the next
 * distance. It also covers how losing a first run and choosing the true final boss change later
 * runs. The "look" command puts the open screen's labels and clickables into Output for the
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using Ink.Runtime;
using Xunit;

public class StoryEventTests
{
	[Fact]
	public void TheStoryAsksTheRunForItsGold()
	{
		using TestGame game = new TestGame();
		game.StartRun();

		game.Do("click StoryEvent_PyreShrine", "click Count your gold", "look");

		// The story text is expected to show the save's current gold.
		Assert.Contains($"storyLabel: By the embers' light you count {game.Managers.GetSaveManager().GetGold()} gold.", game.Output);
	}

	[Fact]
	public void TheMapsStoryEventOpensItsScreen()
	{
		using TestGame game = new TestGame();
		game.StartRun();

		game.Do("click StoryEvent_PyreShrine", "look");

		Assert.True(game.IsOpen(ScreenName.StoryEvent));
		Assert.Contains("speakerLabel: conductor", game.Output);
		Assert.Contains("storyLabel: A shrine of embers glows beside the track.", game.Output);
		Assert.Contains("clickable: Count your gold", game.Output);
	}

	[Fact]
	public void AChosenBranchEndsTheEventWhichIsGoneAfterContinuing()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		first.StartRun();
		first.Do("click StoryEvent_PyreShrine", "click Feed the embers");
		// With no offerings yet, the Feed choice isn't shown, so the click finds nothing and the
		// gold choice is the only one left.
		Assert.Contains("? nothing to click named Feed the embers", first.Output);
		Choice gold = first.Managers.GetStoryManager().Story.currentChoices.Single();
		using (LogCapture log = new LogCapture())
		{
			first.Do("click Count your gold", "click leaveButton");
			Assert.Contains("ReplayManager: recorded StoryChoiceButton", log.Text);
		}
		// The metagame save remembers the chosen Ink choice, and after continuing in a second game
		// the event's node is gone from the map.
		Assert.True(first.Managers.GetSaveManager().GetMetagameSave().GetStoryChoiceSeen(gold));
		Assert.False(first.IsOpen(ScreenName.StoryEvent));
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		second.Do("click startRunButton", "click continueButton", "look");

		Assert.True(second.IsOpen(ScreenName.Map));
		Assert.DoesNotContain("StoryEvent_PyreShrine", second.Output);
	}

	[Fact]
	public void AnOfferingPlayedInBattleShowsInTheEvent()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		first.StartRun();
		SaveManager save = first.Managers.GetSaveManager();
		// Offering is added and the deck is cut to it and the champion, so the hand after
		// deployment and one ended turn holds it.
		save.AddCardToDeck(save.GetAllGameData().FindCardData("Offering"));
		first.KeepInDeck("Offering");
		first.EnterBattle();
		first.DeployChampion();
		first.EndTurn();
		first.Do("click Offering");
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		// The second game starts a new run, yet the event counts the offering made in the first
		// one and now shows the Feed choice.
		second.StartRun();
		second.Do("click StoryEvent_PyreShrine", "look");

		Assert.Contains("The embers remember 1 of your offerings.", second.Output);
		Assert.Contains("clickable: Feed the embers, Count your gold", second.Output);
	}

	[Fact]
	public void AChoiceGrantsTheRewardItsStoryNames()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		// Setting the Ink variable directly makes Feed the embers available without a battle.
		game.Managers.GetStoryManager().InkWriter.SetVariable("offerings", 1);
		SaveManager save = game.Managers.GetSaveManager();
		int torches = save.GetCardCount("Torch");

		game.Do("click StoryEvent_PyreShrine", "click Feed the embers");

		Assert.Equal(torches + 1, save.GetCardCount("Torch"));
	}

	[Fact]
	public void AnEventsFollowUpIsOfferedFromTheNextDistanceAndLeavesTheQueueOncePlayed()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.Do("click StoryEvent_PyreShrine", "click Count your gold", "click leaveButton");
		// The follow-up isn't on the map at the same distance; it is expected only after the first
		// battle moves the run on.
		Assert.False(game.Session.Click("StoryEvent_ShrineEmbers"));
		WinTheFirstBattle(game);

		game.Do("click StoryEvent_ShrineEmbers", "look");
		Assert.Contains("storyLabel: Embers from the shrine have followed the train.", game.Output);
		game.Do("click Let them fade", "click leaveButton");

		Assert.True(game.IsOpen(ScreenName.Map));
		Assert.False(game.Session.Click("StoryEvent_ShrineEmbers"));
		// Once played, the follow-up leaves the save's list of active follow-ups.
		Assert.Empty(game.Managers.GetSaveManager().ActiveSaveData.GetActiveFollowupEvents());
	}

	[Fact]
	public void AfterAFirstRunTheStorysNextStepUnlocksTheTrueFinalBoss()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();
		SaveManager save = game.Managers.GetSaveManager();
		// Dropping the pyre to zero loses the first battle; the back button then opens a character
		// dialogue, advanced at most ten times.
		game.Managers.GetCoreManagers().GetPlayerManager().AdjustTowerHP(-save.GetTowerHP(), true);
		game.Do("wait 60", "click backButton");

		Assert.True(game.IsOpen(ScreenName.CharacterDialogue));
		for (int i = 0; i < 10 && game.IsOpen(ScreenName.CharacterDialogue); i++)
		{
			game.Do("press AdvanceDialogue");
		}
		Assert.True(save.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.TrueFinalBoss));
	}

	[Fact]
	public void TheTrueFinalBossEventComesAtItsDistanceAndChoosingToFightLeadsToItAfterTheFinalBoss()
	{
		using TestGame game = new TestGame();
		SaveManager save = game.Managers.GetSaveManager();
		// The feature is unlocked before the run starts, so the event can appear on this run's
		// map, though not at its first distance.
		save.GetMetagameSave().UnlockFeature(MetagameSaveData.UnlockedFeature.TrueFinalBoss);
		game.StartRun();
		Assert.False(game.Session.Click("StoryEvent_TrueFinalBoss"));
		WinTheFirstBattle(game);

		game.Do("click StoryEvent_TrueFinalBoss", "click Ride on to face it", "click leaveButton");
		// Advancing the distance after choosing to fight is expected to set the victory section to
		// the true final boss.
		save.AdvanceToNextDistance();

		Assert.Equal(VictorySectionState.TrueFinalBoss, save.GetVictorySectionState());
	}

	private static void WinTheFirstBattle(TestGame game)
	{
		game.EnterBattle();
		game.DeployChampion();
		game.EndTurnsUntilTheBattleIsOver();
		// Skips the draft and declines upgrades to get back to the map.
		game.Do("click skipButton", "click noUpgradesButton");
		Assert.True(game.IsOpen(ScreenName.Map), game.Output);
	}
}
