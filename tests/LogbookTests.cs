/*
 * Finishes the story dialogues, marks the raider as discovered and opens the compendium. The clan
 * names must appear among its text labels. On the enemies tab, the raider's button shows its
 * display name, while the archer, never marked, stays undiscovered.
 */
using System.Linq;
using TMPro;
using Xunit;

public class LogbookTests
{
	[Fact]
	public void TheLogbookShowsTheClansChecklistAndTheEnemiesMetInBattle()
	{
		using TestGame game = new TestGame();
		OutpostSteps.FinishStoryDialogues(game);
		SaveManager saveManager = game.Managers.GetSaveManager();
		saveManager.GetMetagameSave().MarkCharacterDiscovered(saveManager.GetAllGameData().FindCharacterData("char-raider"));

		game.Do("click compendiumButton");
		Assert.True(game.IsOpen(ScreenName.Compendium));
		CompendiumScreen logbook = game.Session.OpenScreens().OfType<CompendiumScreen>().Single();
		string[] checklist = logbook.GetComponentsInChildren<TMP_Text>().Select(label => label.text).ToArray();
		Assert.Contains("Hearthkin", checklist);
		Assert.Contains("Stonebound", checklist);

		game.Do("click enemiesButton");
		CharacterButtonUI[] enemies = logbook.GetComponentsInChildren<CharacterButtonUI>();
		Assert.Equal("Raider", enemies.Single(enemy => enemy.name == "Character_Raider").GetCurrentDisplayName());
		Assert.False(enemies.Single(enemy => enemy.name == "Character_Archer").IsDiscovered);
	}
}
