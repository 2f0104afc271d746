/*
 * Checks what a run save keeps across a restart. Each test gives two games one fresh temporary
 * folder: the first plays, is quit through OutpostSteps.QuitOnceSaved and is never disposed, so
 * its files remain, and the second starts over them. Only the second game is disposed, which ends
 * its session and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class SaveTests
{
	[Fact]
	public void ARunInProgressIsOfferedAgainAfterARestartAndResumesWhereItWas()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(first);
		first.Do("click startRunButton", "click startButton");
		Assert.True(first.IsOpen(ScreenName.Map));
		SaveManager firstSave = first.Managers.GetSaveManager();
		string runId = firstSave.ActiveSaveData.GetID();
		string[] deck = firstSave.GetDeckState().Select(card => card.GetCardDataID()).ToArray();
		int gold = firstSave.GetGold();
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		// The first game completed the intro dialogue, and that is kept, so the restarted game
		// opens no character dialogue.
		Assert.False(second.IsOpen(ScreenName.CharacterDialogue));
		second.Do("click startRunButton", "click continueButton");

		Assert.True(second.IsOpen(ScreenName.Map));
		SaveManager saveManager = second.Managers.GetSaveManager();
		Assert.Equal(runId, saveManager.ActiveSaveData.GetID());
		// Card data IDs are compared as ordered arrays, so the deck must come back in the same
		// order.
		Assert.Equal(deck, saveManager.GetDeckState().Select(card => card.GetCardDataID()).ToArray());
		Assert.Equal(gold, saveManager.GetGold());
		MetagameSaveData metagame = saveManager.GetMetagameSave();
		Assert.True(metagame.IsDialogueCompleted("dialogue-intro"));
		Assert.True(metagame.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.SpChallenges));
		Assert.True(metagame.HasDiscoveredCard(deck[0]));
	}

	[Fact]
	public void ARewardNodeTakenBeforeAQuitCannotBeTakenAgainAfterContinuing()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(first);
		first.Do("click startRunButton", "click startButton", "click RewardNode_Recruit");
		int deckSize = first.Managers.GetSaveManager().GetDeckState().Count;
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		second.Do("click startRunButton", "click continueButton");

		Assert.True(second.IsOpen(ScreenName.Map));
		second.Do("click RewardNode_Recruit");
		// The session prints this line when a click finds no such name, so the taken node is gone
		// from the map, and the deck keeps the size it had after the recruit.
		Assert.Contains("? nothing to click named RewardNode_Recruit", second.Output);
		Assert.Equal(deckSize, second.Managers.GetSaveManager().GetDeckState().Count);
	}

	[Fact]
	public void ACorruptRunSaveIsReplacedByAFreshOneAndNoRunIsOffered()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(folder, "saves"));
		string path = Path.Combine(folder, "saves", "save-singlePlayer.json");
		// A truncated JSON object is written where the run save goes before the game starts, so
		// loading it fails.
		File.WriteAllText(path, "{\"runType\": \"Class\", \"gold\": [");

		using LogCapture log = new LogCapture();
		using TestGame game = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(game);
		game.Do("click startRunButton");

		// The capture was opened before the game, so it holds the load error; the last assertion
		// checks that the file was rewritten without its broken gold field.
		Assert.Contains("Save file error", log.Text);
		Assert.False(game.Managers.GetSaveManager().HasRun(RunType.Class));
		Assert.False(game.Session.Click("continueButton"));
		Assert.DoesNotContain("\"gold\": [", File.ReadAllText(path));
	}

	[Fact]
	public void ARunThatIsOverIsNotOfferedToContinue()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(first);
		first.Do("click startRunButton", "click startButton");
		SaveManager firstSave = first.Managers.GetSaveManager();
		// The sequence is marked over and saved at once, so the file holds it before the quit.
		firstSave.SetGameSequence(SaveData.GameSequence.GameOver);
		firstSave.Save();
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		second.Do("click startRunButton");

		Assert.False(second.Session.Click("continueButton"));
	}
}
