/*
 * Checks the audio the game plays and logs. This covers outpost and battle music and ambience,
 * button clicks, the kept mute setting, how sfx and music stingers follow their own mute flags,
 * and the gate that drops repeated cues. Most checks search lines the sound code logs with an
 * "[audio]" prefix, caught by a LogCapture opened just before the step under test. Others ask the
 * audio system which music or sfx is playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LansaLix.Audio;
using UnityEngine;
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
		// The capture starts after the outpost checks, so only what the compendium click logs is
		// searched.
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

			// Carriage returns are stripped so the line end in the expected text matches whatever
			// line endings the log uses.
			Assert.Contains("[audio] music volume 0\n", log.Text.Replace("\r", ""));
			Assert.Contains("[audio] sfx volume 0\n", log.Text.Replace("\r", ""));
			Assert.False(first.IsOpen(ScreenName.Settings));
		}
		// The session is ended without Dispose, which would delete the folder holding the
		// preference the second game must read.
		first.Session.End();

		using LogCapture restartLog = new LogCapture();
		using TestGame second = new TestGame(folder);

		Assert.Contains("[audio] music volume 0\n", restartLog.Text.Replace("\r", ""));
		Assert.True(second.Managers.GetPreferencesManager().GlobalAudioMuted);
	}

	[Fact]
	public void AButtonPlaysTheClickOfTheAudioTypeItIsGiven()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);
		game.Do("click startRunButton");
		GameUISelectable startButton = EngineRuntime.FindActive<GameUISelectable>().Single(button => button.name == "startButton");
		// Overwrites the button's serialized selectedAudioType with the Start value written as an
		// integer, as Unity's JSON utility stores enums.
		JsonUtility.FromJsonOverwrite("{\"selectedAudioType\":" + (int)SoundManager.ButtonAudioType.Start + "}", startButton);
		using LogCapture log = new LogCapture();

		game.Do("click startButton");

		Assert.Contains("[audio] sfx UI_StartGame (", log.Text);
		Assert.DoesNotContain("UI_Click", log.Text);
	}

	[Fact]
	public void ABattlePlaysItsMusicAndItsLossEndsItWithAStinger()
	{
		using LogCapture log = new LogCapture();
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();

		Assert.Equal("Battle_Outskirts", game.Managers.GetSoundManager().GetCurrentMusicTrackName());
		Assert.Contains("[audio] snapshot Combat", log.Text);

		// Lowering the pyre by its whole current health brings it to zero and loses the battle;
		// the 60-frame wait lets the loss play out.
		game.Managers.GetCoreManagers().GetPlayerManager().AdjustTowerHP(-game.Managers.GetSaveManager().GetTowerHP(), true);
		game.Do("wait 60");

		Assert.Null(game.Managers.GetSoundManager().GetCurrentMusicTrackName());
		Assert.Contains("[audio] sfx Music_BattleLost (priority Normal, music stinger", log.Text);
	}

	[Fact]
	public void MutedSfxPlaysAtNoVolumeWhileStingersFollowTheMusicAndAreSkippedWhenItIsMuted()
	{
		using LogCapture log = new LogCapture();
		using (TestGame game = StartWithAudio(sfxMuted: true, musicMuted: false))
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_Click");
			SoundManager.PlayMusicStingerSignal.Dispatch("Music_BattleWon");

			// With sfx muted the click plays at volume 0, while the stinger plays at 0.5, the
			// preferences' global volume over full music volume.
			Assert.Contains("[audio] sfx UI_Click (priority Normal, volume 0)", log.Text);
			Assert.Contains("[audio] sfx Music_BattleWon (priority Normal, music stinger, volume 0.5)", log.Text);
		}
		// Later assertions look only past this length of the log, so lines from the first game
		// can't satisfy them.
		int before = log.Text.Length;
		using (TestGame game = StartWithAudio(sfxMuted: false, musicMuted: true))
		{
			SoundManager.PlayMusicStingerSignal.Dispatch("Music_BattleWon");
			SoundManager.PlaySfxSignal.Dispatch("UI_Click");

			Assert.DoesNotContain("Music_BattleWon", log.Text.Substring(before));
			Assert.Contains("[audio] sfx UI_Click (priority Normal, volume 0.5)", log.Text.Substring(before));
		}
	}

	[Fact]
	public void ARepeatedCueIsIgnoredUntilTheLastGateOnDuplicatesCloses()
	{
		using LogCapture log = new LogCapture();
		using TestGame game = new TestGame();
		SoundManager sound = game.Managers.GetSoundManager();
		int before = log.Text.Length;

		// The handles nest. The first and fourth cues play. The second is dropped inside both
		// gates. The third is still dropped, because the outer gate stays open after the inner is
		// released. That gives two matches.
		int outer = sound.IgnoreDuplicateSoundCues();
		int inner = sound.IgnoreDuplicateSoundCues();
		sound.PlaySfx("Combat_Attack");
		sound.PlaySfx("Combat_Attack");
		sound.ReleaseIgnoreDuplicateCuesHandle(inner);
		sound.PlaySfx("Combat_Attack");
		sound.ReleaseIgnoreDuplicateCuesHandle(outer);
		sound.PlaySfx("Combat_Attack");

		Assert.Equal(2, Regex.Matches(log.Text.Substring(before), "sfx Combat_Attack ").Count);
	}

	/// <summary>
	/// A game whose player set the sound so before: global volume 0.5, sfx and music at full volume.
	/// </summary>
	private static TestGame StartWithAudio(bool sfxMuted, bool musicMuted)
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		// The file is written before the game starts so the game loads it at start; the 0.5
		// volumes expected above match its global volume.
		File.WriteAllText(Path.Combine(folder, "preferences.json"), "{\"audio\":{\"sfxMuted\":" + (sfxMuted ? "true" : "false")
			+ ",\"musicMuted\":" + (musicMuted ? "true" : "false")
			+ ",\"globalMuted\":false,\"mutedInBackground\":false,\"sfxVolume\":1.0,\"musicVolume\":1.0,\"globalVolume\":0.5}}");
		return new TestGame(folder);
	}
}
