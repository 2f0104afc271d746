/*
 * Tests run either in a BattleFixture, where effects and cards are played straight into a battle,
 * or in a TestGame run played through the map with the RunFlow steps. Give adds relics to the
 * save, UnitWithModifiers spawns units carrying room modifiers, and WinFirstBattle takes a run to
 * its first draft.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static BattleFixture;

/// <summary>
/// Room modifiers told of a unit's move, the relic effects called at a battle's end and after its
/// draft, and the statuses armor and regen.
/// </summary>
public class StatusAndModifierTests
{
	private static void Give(TestGame game, string effectJson)
	{
		// The relic's name comes from the effect string's hash, so distinct effects in one test
		// get distinct names unless their hashes collide.
		game.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_Test" + effectJson.GetHashCode(), effectJson));
	}

	private static CharacterState UnitWithModifiers(BattleFixture battle, string modifiers)
	{
		// Spawns a monster with attack 5, health 20 and size 1 carrying the given modifiers, then
		// takes it as the last unit in the monsters' list.
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test\",\"attackDamage\":5,\"health\":20,\"size\":1,\"roomModifiers\":[" + modifiers + "]}}", 0, "Monster");
		return battle.Units(Team.Type.Monsters)[^1];
	}

	/// <summary>
	/// The first battle won as the player wins it, up to its rewards' card draft.
	/// </summary>
	private static void WinFirstBattle(TestGame game)
	{
		game.EnterBattle();
		game.DeployChampion();
		game.EndTurnsUntilTheBattleIsOver();
		Assert.True(game.IsOpen(ScreenName.Draft), game.Output);
	}

	[Fact]
	public void AUnitPlayedMidTurnGivesItsRoomModifiersToTheCardsAlreadyInHand()
	{
		using BattleFixture battle = new BattleFixture();
		Give(battle.Game, """{"effectClassName":"RelicEffectMultiplyMagicPower","paramInt":2}""");
		CharacterState hero = battle.Hero();
		int hp = hero.GetHP();
		CardState spell = battle.AddToHand("Spell", Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":1"));

		string supportCard = "{\"cardType\":\"Spell\",\"effects\":[" + Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"buff\",\"count\":1}]") + "]}";
		// The unit brings a magic power modifier with 2 bonus damage and a modifier holding
		// supportCard, which buffs monsters in its room; both are expected to reach the spell
		// already in hand.
		CharacterState unit = UnitWithModifiers(battle, """{"roomStateModifierClassName":"RoomStateMagicalPowerModifier","paramCardUpgradeData":{"bonusDamage":2}},{"roomStateModifierClassName":"RoomStateNewMoonAlwaysActiveModifier","paramCardData":""" + supportCard + "}");
		battle.Play(spell);

		// Expected loss: the spell's 1 damage plus the 2 bonus doubled by the relic's multiplier
		// of 2, so 5 HP.
		Assert.Equal(hp - (1 + 2 * 2), hero.GetHP());
		Assert.True(unit.GetStatusEffectStacks("buff") > 0);
	}

	[Fact]
	public void PaySkipCostWithPyreHealthCostsMoreAfterABossBattle()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		Give(game, """{"effectClassName":"RelicEffectPaySkipCostWithPyreHealth"}""");
		SaveManager save = game.Managers.GetSaveManager();
		// Sets the scenario's outerTrainBoss so the first battle counts as a boss battle, after
		// which skipping is expected to cost 3 pyre health.
		JsonUtility.FromJsonOverwrite("""{"outerTrainBoss":"Character_Overseer"}""", save.GetCurrentScenarioData());

		WinFirstBattle(game);
		int pyre = save.GetTowerHP();
		game.Do("click skipButton");

		Assert.Equal(pyre - 3, save.GetTowerHP());
	}

	[Fact]
	public void TheBonusCardOfADraftAfterABattleReachesTheDeck()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		Give(game, """{"effectClassName":"RelicEffectAddBonusCardToCardDrafts","paramCardPool":{"cards":["Quake"]},"paramBool":false}""");
		int quakes = RelicTestKit.CountInDeck(game, "Quake");

		WinFirstBattle(game);
		CardUI offered = game.Session.OpenScreens().Single(screen => screen.GetScreenName() == ScreenName.Draft).GetComponentsInChildren<CardUI>()[0];
		using LogCapture log = new LogCapture();
		game.Do("click " + offered.name);

		// The relic adds one Quake, and taking the offered card adds another if it is itself
		// Quake; with 1 Quake before and another card offered, 2 are expected.
		Assert.Equal(quakes + 1 + (offered.name == "Quake" ? 1 : 0), RelicTestKit.CountInDeck(game, "Quake"));
		Assert.DoesNotContain("[Error]", log.Text);
	}

	[Fact]
	public void ArmorAbsorbsDamageAndRegenHealsAfterCombatWithItsRoomsBonus()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWithModifiers(battle, """{"roomStateModifierClassName":"RoomStateRegenModifier","paramInt":1}""");
		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":5}]"));

		battle.PlayEffect(Effect("CardEffectDamage", "Room", "Monsters", "\"paramInt\":4"));
		// With 5 armor and 20 health, 4 damage leaves 20 health and 1 armor; the next 8 damage
		// uses that last armor and takes 7 health, giving 13 and 0.
		Assert.Equal((20, 1), (unit.GetHP(), unit.GetStatusEffectStacks("armor")));
		battle.PlayEffect(Effect("CardEffectDamage", "Room", "Monsters", "\"paramInt\":8"));
		Assert.Equal((13, 0), (unit.GetHP(), unit.GetStatusEffectStacks("armor")));

		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"regen\",\"count\":1}]"));
		RelicTestKit.EndTurn(battle);

		// One regen stack and the room's regen modifier are expected to heal 3 together when the
		// turn ends.
		Assert.Equal(13 + 2 + 1, unit.GetHP());
	}
}
