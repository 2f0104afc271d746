using System;
using LansaLix.Loading;

/// <summary>
/// What a player does at the outpost before the menus answer: reading the story's dialogue to its
/// end, then waiting for the tutorial notes on the train's rooms, on the challenges it unlocked and
/// on the next story step's criteria, and dismissing them. And
/// quitting once the saving is done. These waits run frames until what they wait for has happened.
/// </summary>
public static class OutpostSteps
{
	public static void FinishStoryDialogues(TestGame game)
	{
		for (int i = 0; i < 20 && game.IsOpen(ScreenName.CharacterDialogue); i++)
		{
			game.Do("press AdvanceDialogue");
		}
		SaveManager saveManager = game.Managers.GetSaveManager();
		foreach (OneTimeMessage note in new[] { OneTimeMessage.UnlockedFirstCosmetic, OneTimeMessage.UnlockedPortalRuns, OneTimeMessage.StoryProgressCriteria })
		{
			RunUntil(game, () => saveManager.HasSeenOneTimeMessage(note) && game.IsOpen(ScreenName.Dialog));
			game.Do("press Clicked");
		}
	}

	public static void QuitOnceSaved(TestGame game)
	{
		RunUntil(game, () => !LoadingScreen.IsWorking());
		game.Session.End();
	}

	private static void RunUntil(TestGame game, Func<bool> condition)
	{
		for (int i = 0; i < 3000 && !condition(); i++)
		{
			game.Session.RunFrames(1);
		}
	}
}
