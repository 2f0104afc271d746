/*
 * Tests for how a run ends: a won run, a trial taken at a battle intro, and the true final boss.
 * The helpers use reflection on private fields of the game data. Distances returns the run's list
 * of distances, which the tests shorten or rewrite. Set writes a private field, and AddToGameData
 * registers an asset in one of AllGameData's private lists. Every such change is made before
 * StartRun. WinTheBattle deploys the champion and ends turns until the battle screen closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class RunEndTests
{
	[Fact]
	public void AWonRunGivesTheClansTheirXpAndTheWinAndIsNotOfferedAgain()
	{
		// A fresh temporary folder holds the saves. The second TestGame loads the first one's
		// saves from it, and other tests do not share it.
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		TestGame first = new TestGame(folder);
		// Only distance 0 is kept, and its battle reward is removed, so winning one battle goes
		// straight to the game-over screen.
		Distances(first).RemoveRange(1, Distances(first).Count - 1);
		Set(Distances(first)[0], "battleReward", null);
		first.StartRun();
		WinTheBattle(first);
		Assert.True(first.IsOpen(ScreenName.GameOver), first.Output);
		first.Do("click backButton");
		// The first game is not in a using block; it is quit here once its save is written, before
		// the second game opens the folder.
		OutpostSteps.QuitOnceSaved(first);

		using TestGame second = new TestGame(folder);
		second.DismissMessages();
		SaveManager save = second.Managers.GetSaveManager();
		// A class level above 1 shows that XP was granted to the clan.
		Assert.True(save.GetClassLevelInMetagame("class-hearthkin") > 1);
		Assert.Equal(1, save.GetClassWinCount("class-hearthkin"));
		second.Do("click compendiumButton");
		string[] logbook = second.Session.OpenScreens().OfType<CompendiumScreen>().Single().GetComponentsInChildren<TMP_Text>().Select(label => label.text).ToArray();
		Assert.Contains(save.GetClassLevelInMetagame("class-hearthkin").ToString(), logbook);
		Assert.Contains("Stonebound 0/-1", logbook);
		second.Do("press Cancel", "click startRunButton");
		// Click returns false when there is no continue button, so the won run cannot be resumed.
		Assert.False(second.Session.Click("continueButton"));
	}

	[Fact]
	public void ATrialTakenAtTheBattleIntroPutsItsSinInPlayAndGivesItsRewardAfterTheWin()
	{
		using TestGame game = new TestGame();
		AllGameData allGameData = game.Managers.GetAllGameData();
		TrialData trial = RelicTestKit.Make<TrialData>("Trial_Test", """{"id":"trial-test"}""");
		// The sin adds Insight to the hand at the start of battle. That is how the test can tell
		// the sin is in play.
		Set(trial, "sin", RelicTestKit.Relic<SinsData>("Sin_Test", """{"effectClassName":"RelicEffectAddCardsStartOfBattle","paramCardPool":{"cards":["Insight"]},"paramBool":true,"paramBool3":true}"""));
		trial.RewardList.Add(allGameData.FindGrantableRewardData("Reward_Relic_FrayedRope"));
		TrialDataList trials = RelicTestKit.Make<TrialDataList>("TrialList_Test", "{}");
		Set(trials, "trialDatas", new List<TrialData> { trial });
		// The trial list is attached to the first scenario of distance 0. The trial is also added
		// to the game data so the run can find it.
		Set(Distances(game)[0].GetScenarioData(0), "trialDataList", trials);
		Set(Distances(game)[0], "battleReward", null);
		AddToGameData(game, "trialDatas", trial);
		game.StartRun();

		// The first click on fightButton opens the battle intro. The trial is switched on there
		// before fighting.
		game.Do("click fightButton");
		game.DismissMessages();
		game.Do("click trialToggleButton", "click fightButton");
		game.WaitForThePlayersTurn();
		Assert.Contains("Insight", game.Hand());
		WinTheBattle(game);

		Assert.True(game.IsOpen(ScreenName.Map), game.Output);
		Assert.Contains(game.Managers.GetSaveManager().GetAllRelics(), relic => relic.GetRelicDataID() == "relic-frayed-rope");
	}

	[Fact]
	public void WithTheTrueFinalBossUnlockedTheRunGoesOnToItAfterTheLastBossWhoseKillPreviewSparesItAndWhoseDeathEndsTheRun()
	{
		using TestGame game = new TestGame();
		string wave = """{"characterDataContainerList":{"array":[{"characterData":"Character_Raider"}]}}""";
		// Distance 1 is replaced with a boss battle of four one-Raider waves and a 20-health boss.
		Distances(game)[1] = JsonUtility.FromJson<NodeDistanceData>($$"""
			{"battleReward":"RewardNode_Final","battleDatas":[{"id":"scenario-titan","difficulty":"Boss",
				"spawnPattern":{"bossType":"TrueFinalBoss","spawnGroups":[{{wave}},{{wave}},{{wave}},{{wave}}]},
				"bosses":[{"id":"char-titan","nameKey":"Titan","attackDamage":1,"health":20,"isOuterTrainBoss":true,"bossActionData":"BossAction_Overseer"}]}]}
			""");
		Distances(game).RemoveAt(2);
		// The boss's character data is added to the game data so the run can find it.
		AddToGameData(game, "characterDatas", Distances(game)[1].GetScenarioData(0).GetBossAtIndex(0));
		Set(Distances(game)[0], "battleReward", null);
		game.Managers.GetSaveManager().GetMetagameSave().UnlockFeature(MetagameSaveData.UnlockedFeature.TrueFinalBoss);
		game.StartRun();
		SaveManager save = game.Managers.GetSaveManager();
		// The feature must be unlocked and chosen before the run will go on to this battle.
		save.SetChosenToFightTfb();

		WinTheBattle(game);
		Assert.True(game.IsOpen(ScreenName.Map), game.Output);
		// After the first win the map is open at distance 1, the true final boss.
		Assert.Equal(1, save.GetCurrentDistance());
		// The deployment turn, then one strike of the champion (8) at the boss, and no more: each
		// floor's part shows it. The turn the boss dies ends the battle, waves still to come.
		WinTheBattle(game, turns: 2);
		Assert.Equal(Enumerable.Repeat(12, 3), Enumerable.Range(0, 3).Select(room => game.Managers.GetRoomManager().GetRoom(room).GetOuterTrainBoss().GetHP()));
		CharacterState boss = game.Managers.GetHeroManager().GetOuterTrainBossCharacter();
		// At most three more turns, stopping as soon as the boss's HP reaches 0.
		for (int turn = 0; turn < 3 && boss.GetHP() > 0; turn++)
		{
			game.EndTurn();
		}

		Assert.True(game.IsOpen(ScreenName.GameOver), game.Output);
		Assert.True(save.GetTrackedValue(MetagameSaveData.TrackedValue.DefeatedTrueFinalBoss) > 0);
	}

	private static List<NodeDistanceData> Distances(TestGame game)
	{
		// The list returned is the run data's own list, so changes to it change the run the game
		// plays.
		RunData runData = game.Managers.GetSaveManager().GetAllGameData().GetBalanceData().GetRunData();
		return (List<NodeDistanceData>)typeof(RunData).GetField("distances", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(runData);
	}

	/// <summary>
	/// The list name must be a private instance field of AllGameData whose type is List&lt;T&gt;;
	/// otherwise the cast or the null field makes this throw.
	/// </summary>
	private static void AddToGameData<T>(TestGame game, string list, T asset)
	{
		((List<T>)typeof(AllGameData).GetField(list, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Managers.GetAllGameData())).Add(asset);
	}

	private static void Set(object target, string field, object value)
	{
		// GetField on the runtime type does not find private fields declared on a base class, so
		// the field must be declared on that type itself.
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	/// <summary>
	/// From the map, or the battle's first turn, the champion alone holds the front room until the
	/// battle is over (or for the given turns).
	/// </summary>
	private static void WinTheBattle(TestGame game, int turns = 20)
	{
		// From the map, the battle is entered first. From the battle's first turn, nothing needs
		// to be entered.
		if (game.IsOpen(ScreenName.Map))
		{
			game.EnterBattle();
		}
		// Frames run, 30 at a time for up to 10 rounds, until Warden, the card played below, is in
		// hand.
		for (int i = 0; i < 10 && !game.Hand().Contains("Warden"); i++)
		{
			game.Session.RunFrames(30);
		}
		game.Do("click Warden");
		game.DismissMessages();
		// The loop stops as soon as the game screen closes, when the battle is over, or after the
		// given number of turns.
		for (int turn = 0; turn < turns && game.IsOpen(ScreenName.Game); turn++)
		{
			game.EndTurn();
		}
	}
}
