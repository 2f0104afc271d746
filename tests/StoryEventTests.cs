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
		Assert.Contains("? nothing to click named Feed the embers", first.Output);
		Choice gold = first.Managers.GetStoryManager().Story.currentChoices.Single();
		using (LogCapture log = new LogCapture())
		{
			first.Do("click Count your gold", "click leaveButton");
			Assert.Contains("ReplayManager: recorded StoryChoiceButton", log.Text);
		}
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
		save.AddCardToDeck(save.GetAllGameData().FindCardData("Offering"));
		first.KeepInDeck("Offering");
		first.EnterBattle();
		first.DeployChampion();
		first.EndTurn();
		first.Do("click Offering");
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		second.StartRun();
		second.Do("click StoryEvent_PyreShrine", "look");

		Assert.Contains("The embers remember 1 of your offerings.", second.Output);
		Assert.Contains("clickable: Feed the embers, Count your gold", second.Output);
	}
}
