/*
 * Drives the game end to end through a TestGame or through one battle from a BattleFixture. It
 * checks the champion's room, an enemy wave, the Torch's damage and ember cost, and that the next
 * battle starts without units left over from the last one. It also checks that an unaffordable
 * card stays in hand, that a targeted spell waits for its target, that a killed unit logs no
 * error, and that the ember label shows only in battle. TestGame tests click things by their
 * displayed names through Do, and some read the screen text that Do("look") adds to Output.
 */
using System.Linq;
using Xunit;

public class BattleTests
{
	[Fact]
	public void TheChampionHoldsTheFrontRoomAgainstTheFirstWave()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		// KeepInDeck runs before EnterBattle. The test expects the opening hand to hold only
		// Warden, and a Torch to be in hand after the first EndTurn.
		game.KeepInDeck("Torch");
		game.EnterBattle();
		Assert.Equal(new[] { "Warden" }, game.Hand());

		game.DeployChampion();
		// Single throws on zero or several matches, so this also proves that one deployment made
		// exactly one Warden.
		CharacterState warden = game.Managers.GetMonsterManager().GetCharactersReadOnly().Single(unit => unit.name == "Character_Warden");
		Assert.Equal(0, warden.GetCurrentRoomIndex());

		game.EndTurn();
		CharacterState raider = Assert.Single(game.Heroes());
		// The raider appears in room 0, the same room as the Warden, so the two meet there.
		Assert.Equal(0, raider.GetCurrentRoomIndex());
		// HP and ember are read after the wave arrives, so the deltas checked below come only from
		// the Torch: 6 damage and 1 ember.
		int raiderHP = raider.GetHP();
		int ember = game.Managers.GetCoreManagers().GetPlayerManager().GetEnergy();
		Assert.Contains("Torch", game.Hand());

		game.Do("click Torch");
		Assert.Equal(raiderHP - 6, raider.GetHP());
		Assert.Equal(ember - 1, game.Managers.GetCoreManagers().GetPlayerManager().GetEnergy());

		game.EndTurn();
		// After another turn the raider must be gone, and the tower must still be at full HP, so
		// no damage reached it.
		Assert.DoesNotContain(raider, game.Heroes());
		Assert.Equal(game.Managers.GetSaveManager().GetMaxTowerHP(), game.Managers.GetSaveManager().GetTowerHP());
	}

	[Fact]
	public void TheNextBattleBeginsWithNoneOfTheLastBattlesUnitsAndPlaysACardOnce()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();
		game.DeployChampion();
		game.EndTurnsUntilTheBattleIsOver();
		// These clicks leave the reward screen after the win, so a second battle can be entered.
		game.Do("click skipButton", "click noUpgradesButton");

		game.EnterBattle();

		// Before deployment the monster side must hold only the pyre heart. A Warden kept from the
		// last battle would make Single fail.
		CharacterState pyreHeart = Assert.Single(game.Managers.GetMonsterManager().GetCharactersReadOnly());
		Assert.True(pyreHeart.IsPyreHeart());
		Assert.Equal(game.Managers.GetSaveManager().GetTowerHP(), pyreHeart.GetHP());
		Assert.Empty(game.Managers.GetHeroManager().GetCharactersReadOnly());
		game.DeployChampion();
		// The count is 2: the pyre heart plus one champion. A stale unit or a doubled play would
		// make it 3.
		Assert.Equal(2, game.Managers.GetMonsterManager().GetCharactersReadOnly().Count);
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
		// Removing exactly the current amount leaves 0 ember, so any Footman that costs ember
		// can't be paid for.
		player.RemoveEnergy(player.GetEnergy());

		game.Do("click Footman", "look");

		// Three Footmen still in hand and only the Warden on the board show that the click played
		// nothing.
		Assert.Equal(new[] { "Footman", "Footman", "Footman" }, game.Hand());
		Assert.Single(game.Managers.GetMonsterManager().GetCharactersReadOnly(), unit => unit.name == "Character_Warden");
		// The whole output is passed as the failure message, so a failed run shows what was
		// printed.
		Assert.True(game.Output.Contains("messageLabel: InsufficientEnergy"), game.Output);
	}

	[Fact]
	public void ASpellThatAimsAtAUnitWaitsForTheUnitTheDamageKills()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState raider = battle.Hero();
		CharacterState footman = battle.Monster();
		int footmanHP = footman.GetHP();
		// The damage equals the raider's current HP, so one hit kills it. DropTargetCharacter
		// makes the card wait for a chosen unit.
		CardState spell = battle.AddToHandJson("{\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + BattleFixture.Effect("CardEffectDamage", "DropTargetCharacter", "Heroes", "\"paramInt\":" + raider.GetHP()) + "]}");
		CardUI card = battle.Managers.GetHandUI().GetCardUIList().Single(cardUI => cardUI.GetCardState() == spell);

		InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, card.SelectableUI);
		battle.Settle();
		// After the first click the spell is still in hand: selecting it doesn't play it until a
		// target is clicked.
		Assert.Contains(spell, battle.Cards.GetHand());

		InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, raider.GetCharacterUI().GetComponent<GameUISelectableButton>());
		battle.Settle();

		Assert.DoesNotContain(spell, battle.Cards.GetHand());
		// The champion card stays in hand, so the target click played only the spell.
		Assert.Contains(battle.Cards.GetHand(), card => card.IsChampionCard());
		Assert.False(raider.IsAlive);
		Assert.DoesNotContain(raider, battle.Units(Team.Type.Heroes));
		// The footman's HP is unchanged, so the damage went only to the chosen hero.
		Assert.Equal(footmanHP, footman.GetHP());
	}

	[Fact]
	public void AUnitKilledInBattleLeavesNoErrorAndIsGoneFromItsRoom()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState raider = battle.Hero();
		using LogCapture log = new LogCapture();

		battle.PlayEffect(BattleFixture.Effect("CardEffectDamage", "Room", "Heroes", "\"paramInt\":" + raider.GetHP()));

		Assert.False(raider.IsAlive);
		Assert.DoesNotContain(raider, battle.Units(Team.Type.Heroes));
		Assert.False(log.Text.Contains("[Error]"), log.Text);
	}

	[Fact]
	public void TheHudShowsTheEmberInBattleAlone()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();
		game.Do("look");
		Assert.Contains("energyLabel: " + game.Managers.GetCoreManagers().GetPlayerManager().GetEnergy(), game.Output);

		game.DeployChampion();
		game.EndTurnsUntilTheBattleIsOver();
		// The earlier look already printed energyLabel, so only the text written after this offset
		// is searched.
		int looked = game.Output.Length;
		game.Do("look");

		Assert.DoesNotContain("energyLabel", game.Output.Substring(looked));
	}
}
