/*
 * Checks menu screens reached after the story dialogues. The Label helper finds a text by its
 * parent's name and its own name across all open screens. Two tests start a second TestGame on a
 * fresh temporary folder after ending the first, to check what the save kept. Others check the
 * enemy filter's stats, the menu's audio on return, the map's boss tooltip, the clan mastery
 * meters and the challenge rewards panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LansaLix.Audio;
using TMPro;
using UnityEngine;
using Xunit;

public class MenuScreensTests
{
	private static string Label(TestGame game, string parent, string name)
	{
		// Single fails the test when no label, or more than one, matches that parent and name.
		return game.Session.OpenScreens().SelectMany(screen => screen.GetComponentsInChildren<TMP_Text>()).Single(label => label.transform.parent.name == parent && label.name == name).text;
	}

	[Fact]
	public void TheEnemyFilterShowsTheEnemysStatsAtTheChosenCovenantRank()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);
		SaveManager saveManager = game.Managers.GetSaveManager();
		saveManager.GetMetagameSave().MarkCharacterDiscovered(saveManager.GetAllGameData().FindCharacterData("char-raider"));

		// After the first dropdown click the raider shows health 10 and attack 5.
		game.Do("click compendiumButton", "click enemiesButton", "click dropdown");
		Assert.Equal("10", Label(game, "characterDataUI", "healthLabel"));
		Assert.Equal("5", Label(game, "characterDataUI", "attackDamageLabel"));

		// Three more clicks move the covenant rank, raising the shown stats to 16 and 8.
		game.Do("click dropdown", "click dropdown", "click dropdown");
		Assert.Equal("16", Label(game, "characterDataUI", "healthLabel"));
		Assert.Equal("8", Label(game, "characterDataUI", "attackDamageLabel"));
	}

	[Fact]
	public void BackFromTheLogbookOrTheChallengesTheMenuPlaysItsOwnMixAndAmbience()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);
		CoreAudioSystem audio = game.Managers.GetSoundManager().GetComponent<CoreAudioSystem>();
		List<string> playing = new List<string>();
		// Each visit opens a screen, then leaves it; the log is captured only around leaving, so
		// the snapshot line must come from returning to the menu.
		foreach (string[] visit in new[] { new[] { "click compendiumButton", "click closeButton" }, new[] { "click expertChallengesButton", "click backButton" } })
		{
			game.Do(visit[0]);
			using LogCapture log = new LogCapture();
			game.Do(visit[1]);
			// The list is reused across visits, so it is emptied before being filled.
			playing.Clear();
			audio.DebugFillListOfPlayingSfx(playing);

			Assert.Contains("[audio] snapshot Base", log.Text);
			Assert.Contains("OutpostLoop", playing);
		}
	}

	[Fact]
	public void TheScrollSensitivitySetInTheSettingsIsKeptAfterARestart()
	{
		// A fresh folder per run, so no save left by another test is read.
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(first);
		// Two decreases from the default, which the test expects to leave 58.
		first.Do("click settingsButton", "click decreaseButton", "click decreaseButton", "click closeButton");
		first.Session.End();

		using TestGame second = new TestGame(folder);
		second.Do("click settingsButton");

		// The kept value must reach both the preferences and the slider's label.
		Assert.Equal(58, second.Managers.GetPreferencesManager().ScrollSensitivity);
		Assert.Equal("58", Label(second, "slider", "valueLabel"));
	}

	[Fact]
	public void TheMapNamesTheBossTheRunIsHeadingTo()
	{
		using TestGame game = new TestGame();
		game.StartRun();

		game.Do("look");

		// The "look" output shows the bossTargetUI element's tooltip text.
		Assert.Contains("bossTargetUI (tooltip): The Overseer", game.Output);
	}

	[Fact]
	public void TheLogbooksClanRowsShowTheirCardMastery()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);

		game.Do("click compendiumButton");

		ClassCardMasteryMeterUI[] meters = game.Session.OpenScreens().OfType<CompendiumScreen>().Single().GetComponentsInChildren<ClassCardMasteryMeterUI>();
		// Two meters, reading 0 of 8 and 0 of 4 cards.
		Assert.Equal(new[] { "0/8", "0/4" }, meters.Select(meter => meter.GetComponentInChildren<TMP_Text>().text));
		// Every active clan row shows its second-champion locked image.
		Assert.All(EngineRuntime.FindActive<ClanChecklistSection>(), row => Assert.True(row.transform.Cast<Transform>().Single(child => child.name == "secondChampionLockedImage").gameObject.activeSelf));
	}

	[Fact]
	public void TheTrainScreenEquipsARoomOnAFloorAndKeepsItAfterARestart()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		OutpostSteps.FinishStoryDialogues(first);
		first.Do("click trainCustomizationButton", "click floor2", "click Room_Lantern");
		Assert.Equal("Lantern Car", Label(first, "floorRoot", "floor2"));
		// Waits for the loading screen to stop working before ending, so the equipped room is
		// saved.
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		second.Do("click trainCustomizationButton");

		// Equipped cosmetic index 1 matches the floor2 button, which now holds the lantern car
		// while floor1 stays plain.
		Assert.Equal("room-lantern", second.Managers.GetSaveManager().GetMetagameSave().GetEquippedRoomCosmetic(1));
		Assert.Equal("Lantern Car", Label(second, "floorRoot", "floor2"));
		Assert.Equal("Plain Car", Label(second, "floorRoot", "floor1"));
	}

	[Fact]
	public void TheChallengesShowTheirRewardProgressAndOpenAndCloseTheRewards()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);

		game.Do("click expertChallengesButton");
		Assert.Equal("Win all challenges", Label(game, "challengeCountMeter", "valueLabel"));

		game.Do("click rewardsButton");
		ChallengeRewardsItemUI reward = EngineRuntime.FindActive<ChallengeRewardsItemUI>().Single();
		Assert.Equal("Forge Car", reward.GetComponentInChildren<TMP_Text>().text);
		// The reward's lockedRoot is shown because no challenge has been won yet.
		Assert.True(reward.transform.Cast<Transform>().Single(child => child.name == "lockedRoot").gameObject.activeSelf);

		game.Do("click closeButton");
		// Closing removes the reward items while the challenge screen stays open.
		Assert.Empty(EngineRuntime.FindActive<ChallengeRewardsItemUI>());
		Assert.True(game.IsOpen(ScreenName.ChallengeProgress));
	}
}
