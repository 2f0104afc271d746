/*
 * Each test runs a BattleFixture battle. Relics added mid-battle go through Give, while mutators
 * passed to the fixture's constructor are in place from the battle's start. Units are spawned from
 * inline character JSON through PlayEffect, and the statically imported Effect helper builds the
 * other effect JSON. Turns pass through RelicTestKit.EndTurn, and results are read from the
 * managers and from CharacterState.
 */
using System.Linq;
using Xunit;
using static BattleFixture;

/// <summary>
/// Relic effects that act in battle, each relic given in the first battle as a relic reward gives it.
/// </summary>
public class RelicEffectTestsBattle
{
	private static RelicState Give(BattleFixture battle, string effectJson)
	{
		// The asset name ends with the effect JSON's hash, so two relics with different JSON in
		// one test get different names.
		return battle.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_Test" + effectJson.GetHashCode(), effectJson));
	}

	[Fact]
	public void PayCardCostWithPyreHealthPaysForACardTheEmberCannotCover()
	{
		using BattleFixture battle = new BattleFixture();
		Give(battle, """{"effectClassName":"RelicEffectPayCardCostWithPyreHealth","paramInt":2}""");
		battle.Monster();
		int energy = battle.Managers.GetPlayerManager().GetEnergy();
		int pyreHealth = battle.Managers.GetSaveManager().GetTowerHP();
		// The cost is one above current energy, so energy alone cannot pay it.
		CardState card = battle.AddToHandJson("{\"cost\":" + (energy + 1) + ",\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":1}]") + "]}");

		Assert.True(battle.Play(card));

		// The whole cost comes from pyre health at 2 per point: with 3 energy the card costs 4 and
		// takes 8 health, while energy is untouched.
		Assert.Equal(pyreHealth - 2 * (energy + 1), battle.Managers.GetSaveManager().GetTowerHP());
		Assert.Equal(energy, battle.Managers.GetPlayerManager().GetEnergy());
	}

	[Fact]
	public void AddBattleCardToHandOnUnitTriggerGivesACardWhenAnEnemyDies()
	{
		using BattleFixture battle = new BattleFixture();
		// Adds one Insight to the hand when a unit of the heroes team dies.
		Give(battle, """{"effectClassName":"RelicEffectAddBattleCardToHandOnUnitTrigger","paramCardPool":{"cards":["Insight"]},"paramSourceTeam":"Heroes","paramTrigger":"OnDeath","paramInt":1}""");
		battle.Hero();

		// 100 damage to the heroes in the room kills the hero.
		battle.PlayEffect(Effect("CardEffectDamage", "Room", "Heroes", "\"paramInt\":100"));

		Assert.Contains(battle.Cards.GetHand(), card => card.GetAssetName() == "Insight");
	}

	[Fact]
	public void MonstersAreAllSubtypesLetsAnyUnitPassASubtypeCheck()
	{
		using BattleFixture battle = new BattleFixture();
		// This relic needs the spawned monster to have SubtypesData_Test, which the plain monster
		// lacks, so no card comes.
		Give(battle, """{"effectClassName":"RelicEffectAddBattleCardToHandOnUnitTrigger","paramCardPool":{"cards":["Insight"]},"paramSourceTeam":"Monsters","paramTrigger":"OnSpawn","paramCharacterSubtype":{"key":"SubtypesData_Test"}}""");
		battle.Monster();
		Assert.DoesNotContain(battle.Cards.GetHand(), card => card.GetAssetName() == "Insight");

		// Once every monster counts as every subtype, the same spawn passes the check.
		Give(battle, """{"effectClassName":"RelicEffectMonstersAreAllSubtypes"}""");
		battle.Monster();

		Assert.Contains(battle.Cards.GetHand(), card => card.GetAssetName() == "Insight");
	}

	[Fact]
	public void PyreHeartResurrectionBringsThePyreBackOnceWithAShareOfItsHealth()
	{
		using BattleFixture battle = new BattleFixture();
		Give(battle, """{"effectClassName":"RelicEffectPyreHeartResurrection","paramFloat":0.5}""");
		int maxHealth = battle.Managers.GetSaveManager().GetMaxTowerHP();
		int pyreRoom = battle.Managers.GetRoomManager().GetPyreRoom().GetRoomIndex();

		// A hero in the pyre room whose attack is 10 above the pyre's maximum health, so one hit
		// takes the pyre below zero.
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnHero\",\"targetTeamType\":\"Heroes\",\"paramCharacterData\":{\"id\":\"char-test-brute\",\"attackDamage\":" + (maxHealth + 10) + ",\"health\":500,\"size\":1,\"canAttack\":true}}", pyreRoom);

		RelicTestKit.EndTurn(battle);

		// The pyre returns with half its maximum, integer-divided; e.g. 60 gives 30.
		Assert.Equal(maxHealth / 2, battle.Managers.GetSaveManager().GetTowerHP());
		// The run records the resurrection as used.
		Assert.True(battle.Managers.GetSaveManager().GetRelicPersistentState().HasPyreResurrectionTriggeredThisRun());
	}

	[Fact]
	public void MultiplyMagicPowerMultipliesTheMagicPowerSpellsGetInTheRoom()
	{
		using BattleFixture battle = new BattleFixture();
		Give(battle, """{"effectClassName":"RelicEffectMultiplyMagicPower","paramInt":3}""");
		// A monster in room 0 with a magic power modifier worth 2 bonus damage.
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test\",\"attackDamage\":5,\"health\":20,\"size\":1,\"roomModifiers\":[{\"roomStateModifierClassName\":\"RoomStateMagicalPowerModifier\",\"paramCardUpgradeData\":{\"bonusDamage\":2}}]}}", 0, "Monster");
		CharacterState hero = battle.Hero();
		int hp = hero.GetHP();

		battle.PlayEffect(Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":1"));

		// The 1 damage spell gets 2 bonus times 3, for 7 in total.
		Assert.Equal(hp - (1 + 2 * 3), hero.GetHP());
	}

	[Fact]
	public void AddCardsStartOfBattlePutsThePoolsCardsInTheOpeningHand()
	{
		using BattleFixture battle = new BattleFixture(RelicTestKit.Relic<MutatorData>("Mutator_BattleCards", """
			{"effectClassName":"RelicEffectAddCardsStartOfBattle","paramCardPool":{"cards":["Insight","Offering"]},"paramBool":true,"paramBool3":true}
			"""));

		// The mutator is given at the battle's start, so the opening hand holds both pool cards.
		Assert.Contains(battle.Cards.GetHand(), card => card.GetAssetName() == "Insight");
		Assert.Contains(battle.Cards.GetHand(), card => card.GetAssetName() == "Offering");
	}

	[Fact]
	public void OverridePyreHeartPutsTheRelicsCharacterInThePyreRoom()
	{
		using BattleFixture battle = new BattleFixture(RelicTestKit.Relic<MutatorData>("Mutator_Pyre", """
			{"effectClassName":"RelicEffectOverridePyreHeart","paramCharacters":[{"id":"char-test-pyre","nameKey":"Test_Pyre","attackDamage":7,"health":50,"size":1,"canAttack":true}]}
			"""));

		// The pyre heart takes the relic character's attack of 7.
		Assert.Equal(7, battle.Managers.GetRoomManager().GetPyreRoom().GetPyreHeart().GetAttackDamage());
	}

	[Fact]
	public void AddChampionCardToHandGivesAChampionWhenTheDrawBroughtNone()
	{
		using BattleFixture battle = new BattleFixture(
			RelicTestKit.Relic<MutatorData>("Mutator_NoChampion", """{"effectClassName":"RelicEffectPurgeChampion"}"""),
			RelicTestKit.Relic<MutatorData>("Mutator_ChampionInHand", """{"effectClassName":"RelicEffectAddChampionCardToHand","paramRandomChampionPool":{"champions":[{"championCard":"Golem"}]}}"""));

		// The first mutator purges the champion, so only the second can have put the pool's Golem
		// in hand.
		Assert.Contains(battle.Cards.GetHand(), card => card.GetAssetName() == "Golem");
	}

	[Fact]
	public void DisableCharacterDespawnsKeepsAUnitThatWouldDespawn()
	{
		using BattleFixture battle = new BattleFixture();
		// A unit whose OnSpawn trigger despawns itself.
		string despawningUnit = "{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test-fleeting\",\"attackDamage\":1,\"health\":5,\"size\":1,\"triggers\":[{\"trigger\":\"OnSpawn\",\"effects\":[{\"effectStateName\":\"CardEffectDespawnCharacter\",\"targetMode\":\"Self\",\"paramInt\":1,\"paramBool\":true}]}]}}";
		battle.PlayEffect(despawningUnit, 0, "Monster");
		// Without the relic, the unit is gone right after spawning.
		Assert.Empty(battle.Units(Team.Type.Monsters));

		Give(battle, """{"effectClassName":"RelicEffectDisableCharacterDespawns"}""");
		battle.PlayEffect(despawningUnit, 0, "Monster");

		// With the relic, the same spawn leaves one unit in place.
		Assert.Single(battle.Units(Team.Type.Monsters));
	}

	[Fact]
	public void PreventStatusEffectDecayKeepsTheStacksOfItsStatusOverTheTurnEnd()
	{
		using BattleFixture battle = new BattleFixture();
		// Reflection reaches the manager's private statusEffectDatas list so two test statuses can
		// be registered; both are set to remove a stack at turn end.
		System.Collections.Generic.List<StatusEffectData> statusEffects = (System.Collections.Generic.List<StatusEffectData>)typeof(StatusEffectManager).GetField("statusEffectDatas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(battle.Managers.GetStatusEffectManager());
		foreach (string id in new[] { "test_kept", "test_decaying" })
		{
			statusEffects.Add(RelicTestKit.Make<StatusEffectData>("StatusEffect_" + id, "{\"id\":\"" + id + "\",\"removeStackAtEndOfTurn\":true}"));
		}
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test-wall\",\"attackDamage\":1,\"health\":100,\"size\":1,\"canAttack\":true}}", 0, "Monster");
		CharacterState footman = battle.Units(Team.Type.Monsters)[^1];
		// Three stacks of each status on the room's monsters.
		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"test_kept\",\"count\":3},{\"statusId\":\"test_decaying\",\"count\":3}]"));
		Give(battle, """{"effectClassName":"RelicEffectPreventStatusEffectDecay","paramStatusEffects":[{"statusId":"test_kept","count":1}]}""");

		RelicTestKit.EndTurn(battle);
		RelicTestKit.EndTurn(battle);

		// After two turn ends the protected status keeps its 3 stacks, while the test expects the
		// other to have lost only one.
		Assert.Equal(3, footman.GetStatusEffectStacks("test_kept"));
		Assert.Equal(2, footman.GetStatusEffectStacks("test_decaying"));
	}

	[Fact]
	public void UnitAbilityRelicsHurtTheUnitThatActivatesItAndCountItAsASpellPlayed()
	{
		using BattleFixture battle = new BattleFixture();
		// A zero-cost unit ability that adds one regen to the room's monsters.
		string ability = "{\"cost\":0,\"cardType\":\"Spell\",\"isUnitAbility\":true,\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"regen\",\"count\":1}]") + "]}";
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test-adept\",\"attackDamage\":1,\"health\":20,\"size\":1,\"unitAbility\":" + ability + "}}", 0, "Monster");
		CharacterState adept = battle.Units(Team.Type.Monsters)[^1];
		// A listener that gains one armor whenever a spell is played.
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test-listener\",\"attackDamage\":1,\"health\":20,\"size\":1,\"triggers\":[{\"trigger\":\"CardSpellPlayed\",\"effects\":[" + Effect("CardEffectAddStatusEffect", "Self", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":1}]") + "]}]}}", 0, "Monster");
		CharacterState listener = battle.Units(Team.Type.Monsters)[^1];
		Give(battle, """{"effectClassName":"RelicEffectDamageOnUnitAbility","paramInt":3}""");
		Give(battle, """{"effectClassName":"RelicEffectIncantTriggeredByUnitAbilities"}""");
		RelicTestKit.EndTurn(battle);
		int hp = adept.GetHP();

		// Settle lets the ability's effects and triggers resolve before the checks.
		Assert.True(adept.ActivateUnitAbility(battle.Cards));
		battle.Settle();

		// The adept loses 3 health, and the listener's single armor shows the ability counted as a
		// spell played.
		Assert.Equal(hp - 3, adept.GetHP());
		Assert.Equal(1, listener.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void OnSpawnHeroSubstitutionSpawnsTheSubstituteInsteadOfTheHero()
	{
		using BattleFixture battle = new BattleFixture();
		// Replaces a spawning raider with an archer.
		Give(battle, """{"effectClassName":"RelicEffectOnSpawnHeroSubstitution","paramCharacterSubstitution":{"entries":[{"UnitBefore":"Character_Raider","UnitAfter":"Character_Archer"}]}}""");

		CharacterState hero = battle.Hero();

		// The spawned hero's source data is the archer.
		Assert.Equal("Character_Archer", hero.GetSourceCharacterData().name);
	}

	[Fact]
	public void DamageEnemyOnAscendAndDescendHurtAnEnemyMovedThroughArmor()
	{
		using BattleFixture battle = new BattleFixture();
		Give(battle, """{"effectClassName":"RelicEffectDamageEnemyOnAscend","paramInt":2}""");
		Give(battle, """{"effectClassName":"RelicEffectDamageEnemyOnDescend","paramInt":3}""");
		CharacterState hero = battle.Hero();
		// Ten armor on the hero; the health checks below show these relics' damage still reaches
		// health.
		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "Room", "Heroes", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":10}]"));
		int hp = hero.GetHP();

		// Bumping by 1 moves the hero from room 0 to 1, an ascend costing 2 health.
		battle.PlayEffect(Effect("CardEffectBump", "FrontInRoom", "Heroes", "\"paramInt\":1"));
		Assert.Equal(1, hero.GetCurrentRoomIndex());
		Assert.Equal(hp - 2, hero.GetHP());

		// Played in room 1, a bump of -1 moves the hero back to 0, a descend costing 3 more.
		battle.PlayEffect(Effect("CardEffectBump", "FrontInRoom", "Heroes", "\"paramInt\":-1"), 1);
		Assert.Equal(0, hero.GetCurrentRoomIndex());
		Assert.Equal(hp - 2 - 3, hero.GetHP());
	}
}
