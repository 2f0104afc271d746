using System;
using System.Collections.Generic;
using System.IO;
using LansaLix.Audio;
using Xunit;

public class SoundTests
{
	[Fact]
	public void TheOutpostPlaysItsMusicAndAmbienceAndTheButtonsClick()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);
		CoreAudioSystem audio = game.Managers.GetSoundManager().GetComponent<CoreAudioSystem>();
		List<string> playing = new List<string>();
		audio.DebugFillListOfPlayingSfx(playing);

		Assert.Equal("Outpost", audio.GetCurrentMusicTrackName());
		Assert.Contains("OutpostLoop", playing);

		using LogCapture log = new LogCapture();
		game.Do("click compendiumButton");
		playing.Clear();
		audio.DebugFillListOfPlayingSfx(playing);

		Assert.Contains("[audio] sfx UI_Click ", log.Text);
		Assert.Contains("[audio] snapshot Alt", log.Text);
		Assert.DoesNotContain("OutpostLoop", playing);
	}

	[Fact]
	public void TurningTheSoundOffInTheSettingsSilencesTheGameFromThenOn()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(first);
		using (LogCapture log = new LogCapture())
		{
			first.Do("click settingsButton", "click soundToggle", "click closeButton");

			Assert.Contains("[audio] music volume 0\n", log.Text.Replace("\r", ""));
			Assert.Contains("[audio] sfx volume 0\n", log.Text.Replace("\r", ""));
			Assert.False(first.IsOpen(ScreenName.Settings));
		}
		first.Session.End();

		using LogCapture restartLog = new LogCapture();
		using TestGame second = new TestGame(folder);

		Assert.Contains("[audio] music volume 0\n", restartLog.Text.Replace("\r", ""));
		Assert.True(second.Managers.GetPreferencesManager().GlobalAudioMuted);
	}
}
