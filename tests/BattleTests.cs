using System.Linq;
using Xunit;

public class BattleTests
{
	[Fact]
	public void TheChampionHoldsTheFrontRoomAgainstTheFirstWave()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.KeepInDeck("Torch");
		game.EnterBattle();
		Assert.Equal(new[] { "Warden" }, game.Hand());

		game.DeployChampion();
		CharacterState warden = game.Managers.GetMonsterManager().GetCharactersReadOnly().Single(unit => unit.name == "Character_Warden");
		Assert.Equal(0, warden.GetCurrentRoomIndex());

		game.EndTurn();
		CharacterState raider = Assert.Single(game.Heroes());
		Assert.Equal(0, raider.GetCurrentRoomIndex());
		int raiderHP = raider.GetHP();
		int ember = game.Managers.GetCoreManagers().GetPlayerManager().GetEnergy();
		Assert.Contains("Torch", game.Hand());

		game.Do("click Torch");
		Assert.Equal(raiderHP - 6, raider.GetHP());
		Assert.Equal(ember - 1, game.Managers.GetCoreManagers().GetPlayerManager().GetEnergy());

		game.EndTurn();
		Assert.DoesNotContain(raider, game.Heroes());
		Assert.Equal(game.Managers.GetSaveManager().GetMaxTowerHP(), game.Managers.GetSaveManager().GetTowerHP());
	}

	[Fact]
	public void ACardCostingMoreEmberThanThePlayerHasStaysInHand()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.KeepInDeck("Footman");
		game.EnterBattle();
		game.DeployChampion();
		game.EndTurn();
		PlayerManager player = game.Managers.GetCoreManagers().GetPlayerManager();
		player.RemoveEnergy(player.GetEnergy());

		game.Do("click Footman", "look");

		Assert.Equal(new[] { "Footman", "Footman", "Footman" }, game.Hand());
		Assert.Single(game.Managers.GetMonsterManager().GetCharactersReadOnly(), unit => unit.name == "Character_Warden");
		Assert.True(game.Output.Contains("messageLabel: InsufficientEnergy"), game.Output);
	}
}
