/*
 * Drives the challenge screen through TestGame commands, then reads the resulting run from the
 * save manager. One test launches the shipped first challenge and checks the run's type, challenge
 * id and class. The other adds a second challenge to the balance data and shows it cannot start
 * until the first is marked won. Both tests clear the story dialogues first, because the
 * challenges button does not respond before that, as the second test asserts.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
	[Fact]
	public void TheChallengeScreenLaunchesTheChosenChallenge()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);

		game.Do("click expertChallengesButton");
		Assert.True(game.IsOpen(ScreenName.ChallengeProgress));
		// The challenge is selected by its id, which is also its clickable name, and then started.
		game.Do("click challenge-first-spark", "click startButton");

		Assert.True(game.IsOpen(ScreenName.Map));
		Assert.False(game.IsOpen(ScreenName.ChallengeProgress));
		SaveManager saveManager = game.Managers.GetSaveManager();
		Assert.Equal(RunType.MalickaChallenge, saveManager.GetRunType());
		Assert.Equal("challenge-first-spark", saveManager.GetSpChallengeId());
		// The challenge run carries its own class, here the stonebound one.
		Assert.Equal("class-stonebound", saveManager.GetMainClass().GetID());
	}

	[Fact]
	public void ChallengesStayLockedUntilTheirTurn()
	{
		using TestGame game = new TestGame();
		Assert.False(game.Session.Click("expertChallengesButton"));

		List<SpChallengeData> challenges = game.Managers.GetSaveManager().GetBalanceData().GetSpChallenges();
		// A copy of the first challenge with only its id overwritten, added to the live list
		// before the outpost opens so the challenge screen lists it.
		SpChallengeData second = Object.Instantiate(challenges[0]);
		JsonUtility.FromJsonOverwrite("{\"id\":\"challenge-second\"}", second);
		challenges.Add(second);
		OutpostSteps.FinishStoryDialogues(game);
		game.Do("click expertChallengesButton", "click challenge-second");

		Assert.False(game.Session.Click("startButton"));
		Assert.False(game.IsOpen(ScreenName.Map));

		// The first challenge is marked won directly instead of being played; the second is then
		// selected again so the start button acts on it.
		game.Managers.GetSaveManager().GetMetagameSave().Cheat_SetSPChallengeWon("challenge-first-spark");
		game.Do("click challenge-first-spark", "click challenge-second", "click startButton");

		Assert.True(game.IsOpen(ScreenName.Map));
		Assert.Equal("challenge-second", game.Managers.GetSaveManager().GetSpChallengeId());
	}
}
