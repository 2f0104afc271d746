/*
 * Plays the opening story dialogue of a fresh game through input commands. One test records each
 * new text of the typewriter label as the dialogue advances, then checks the save: the dialogue is
 * completed, the next story step is set and challenges are unlocked. Another test reads the
 * speaker and line from the "look" output and checks that the captured console log holds no error.
 * The last test cancels the skip prompt once, then confirms it.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using Xunit;

public class DialogueTests
{
	[Fact]
	public void TheStoryDialogueShowsItsLinesInTurnAndTakesTheStoryOn()
	{
		using TestGame game = new TestGame();
		Assert.True(game.IsOpen(ScreenName.CharacterDialogue));
		CharacterDialogueScreen screen = game.Session.OpenScreens().OfType<CharacterDialogueScreen>().Single();
		TMP_Text line = screen.GetComponentsInChildren<TMP_Text>().Single(label => label.name == "typewriter");

		List<string> shown = new List<string>();
		// At most ten presses; the loop stops early once the dialogue screen closes. A text equal
		// to the last one recorded is not added again, so a line that stays up over several
		// presses counts once.
		for (int i = 0; i < 10 && game.IsOpen(ScreenName.CharacterDialogue); i++)
		{
			if (shown.LastOrDefault() != line.text)
			{
				shown.Add(line.text);
			}
			game.Do("press AdvanceDialogue");
		}

		// Empty texts are dropped before comparing against the three localized intro lines.
		Assert.Equal(new[] { "Dialogue_Intro_1".Localize(), "Dialogue_Intro_2".Localize(), "Dialogue_Intro_3".Localize() }, shown.Where(text => text != string.Empty));
		SaveManager saveManager = game.Managers.GetSaveManager();
		Assert.True(saveManager.GetMetagameSave().IsDialogueCompleted("dialogue-intro"));
		Assert.Equal("Story_TrueFinalBoss", saveManager.GetNextStoryProgressionData().name);
		Assert.True(saveManager.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.SpChallenges));
	}

	[Fact]
	public void TheDialogueShowsWhoIsSpeakingWithTheLine()
	{
		using LogCapture log = new LogCapture();
		using TestGame game = new TestGame();

		game.Do("look");

		Assert.Contains("speakerLabel: " + "DialogueCharacter_Conductor_Name".Localize(), game.Output);
		Assert.Contains("typewriter: " + "Dialogue_Intro_1".Localize(), game.Output);
		// The captured log is passed as the failure message so a failing run shows it.
		Assert.False(log.Text.Contains("[Error]"), log.Text);
	}

	[Fact]
	public void SkippingADialogueAsksFirstAndThenCountsItAsSeen()
	{
		using TestGame game = new TestGame();
		SaveManager saveManager = game.Managers.GetSaveManager();

		// Cancel brings up a confirmation; button2 declines it, so the dialogue stays open and is
		// not counted as completed, while button1 below confirms it.
		game.Do("press Cancel", "click button2");
		Assert.True(game.IsOpen(ScreenName.CharacterDialogue));
		Assert.False(saveManager.GetMetagameSave().IsDialogueCompleted("dialogue-intro"));

		game.Do("press Cancel", "click button1");
		Assert.False(game.IsOpen(ScreenName.CharacterDialogue));
		Assert.True(saveManager.GetMetagameSave().IsDialogueCompleted("dialogue-intro"));
	}
}
