/*
 * Tests for room modifiers carried by a unit of the player's. Each test spawns a test unit (attack
 * 5, health 20, size 1) whose character data lists one or more modifiers. The unit is spawned into
 * a room with CardEffectSpawnMonster. The test then plays effects, plays cards or ends a turn, and
 * checks stats, status stacks, energy, hand size or corruption. The string helpers build JSON that
 * the fixture reads: Modifier makes one modifier object, and UnitWithModifiers places a
 * comma-separated list of them in the character's roomModifiers array. AddStatus builds an effect
 * that adds stacks of a status to the player's units. Expected values are written as sums of these
 * base numbers.
 */
using Xunit;

/// <summary>
/// Room modifiers, each carried by a unit of the player's played into the first battle's front room.
/// </summary>
public class RoomModifierTests
{
	/// <summary>
	/// A unit whose character carries the one room modifier given (fields in data/assets format),
	/// played from a unit card into the room.
	/// </summary>
	private static CharacterState UnitWith(BattleFixture battle, string modifierClass, string fields = "", int room = 0)
	{
		return UnitWithModifiers(battle, Modifier(modifierClass, fields), room);
	}

	private static string Modifier(string modifierClass, string fields = "")
	{
		// Modifier("RoomStateBuffModifier", "\"paramInt\":3") gives
		// {"roomStateModifierClassName":"RoomStateBuffModifier","paramInt":3}. With empty fields
		// no comma is added, so the JSON stays valid.
		return "{\"roomStateModifierClassName\":\"" + modifierClass + "\"" + (fields.Length > 0 ? "," + fields : "") + "}";
	}

	private static CharacterState UnitWithModifiers(BattleFixture battle, string modifiers, int room = 0)
	{
		// The modifiers argument must be JSON objects joined by commas, as Modifier builds them.
		// Attack 5 and health 20 are the base numbers the tests' expected values start from.
		string character = "{\"id\":\"char-test\",\"attackDamage\":5,\"health\":20,\"size\":1,\"canAttack\":true,\"roomModifiers\":[" + modifiers + "]}";
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":" + character + "}", room, "Monster");
		// The last monster in the given room is taken to be the unit just spawned.
		return battle.Units(Team.Type.Monsters, room)[^1];
	}

	[Fact]
	public void CapacityModifierRaisesTheRoomsCapacity()
	{
		using BattleFixture battle = new BattleFixture();
		RoomState room = battle.Managers.GetRoomManager().GetRoom(0);
		// The capacity is read before the unit arrives, so the check below measures only the
		// modifier's paramInt of 2.
		int max = room.GetCapacityInfo(Team.Type.Monsters).max;

		UnitWith(battle, "RoomStateCapacityModifier", "\"paramInt\":2");

		Assert.Equal(max + 2, room.GetCapacityInfo(Team.Type.Monsters).max);
	}

	private static string AddStatus(string statusId, int count, string targetMode = "Room")
	{
		// BattleFixture.Effect takes the effect class, target mode, target team and extra fields.
		// Here the effect adds count stacks of statusId.
		return BattleFixture.Effect("CardEffectAddStatusEffect", targetMode, "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"" + statusId + "\",\"count\":" + count + "}]");
	}

	private static int Energy(BattleFixture battle)
	{
		return battle.Managers.GetPlayerManager().GetEnergy();
	}

	[Fact]
	public void BuffModifierAddsStacksToBuffsGivenInTheRoom()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWith(battle, "RoomStateBuffModifier", "\"paramInt\":3");

		battle.PlayEffect(AddStatus("buff", 1));

		// One stack is given and the modifier adds 3, so the unit ends with 4.
		Assert.Equal(4, unit.GetStatusEffectStacks("buff"));
	}

	[Fact]
	public void RegenModifierAddsStacksToRegenGivenInTheRoom()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWith(battle, "RoomStateRegenModifier", "\"paramInt\":2");

		battle.PlayEffect(AddStatus("regen", 1));

		// One stack is given and the modifier adds 2, so the unit ends with 3.
		Assert.Equal(3, unit.GetStatusEffectStacks("regen"));
	}

	[Fact]
	public void DamageCostModifierRaisesTheCostOfDamageCardsOnly()
	{
		using BattleFixture battle = new BattleFixture();
		UnitWith(battle, "RoomStateDamageCostModifier", "\"paramInt\":1");
		// The hero gives the damage effect a target in the room.
		battle.Hero();
		int energy = Energy(battle);

		battle.PlayEffect(BattleFixture.Effect("CardEffectDamage", "Room", "Heroes", "\"paramInt\":1"));
		battle.PlayEffect(AddStatus("armor", 1));

		// The total drop of 1 is the damage card's added cost. The armor card, which deals no
		// damage, adds nothing.
		Assert.Equal(energy - 1, Energy(battle));
	}

	[Fact]
	public void HealCostModifierRaisesTheCostOfHealCards()
	{
		using BattleFixture battle = new BattleFixture();
		UnitWith(battle, "RoomStateHealCostModifier", "\"paramInt\":2");
		int energy = Energy(battle);

		battle.PlayEffect(BattleFixture.Effect("CardEffectHeal", "Room", "Monsters", "\"paramInt\":1"));

		// The heal card costs 2 more, the modifier's paramInt.
		Assert.Equal(energy - 2, Energy(battle));
	}

	[Fact]
	public void FirstSpellCostModifierChangesOnlyTheFirstSpellOfTheTurn()
	{
		using BattleFixture battle = new BattleFixture();
		UnitWith(battle, "RoomStateFirstSpellCostModifier", "\"paramInt\":1");
		int energy = Energy(battle);

		battle.PlayEffect(AddStatus("armor", 1));
		battle.PlayEffect(AddStatus("armor", 1));

		// Two spells are played but only 1 energy is spent, so the change applies to the first
		// spell of the turn only.
		Assert.Equal(energy - 1, Energy(battle));
	}

	[Fact]
	public void FriendlyDamageMultiplierModifierMultipliesTheAttackOfThePlayersUnits()
	{
		using BattleFixture battle = new BattleFixture();
		UnitWith(battle, "RoomStateFriendlyDamageMultiplierModifier", "\"paramInt\":2");

		CharacterState footman = battle.Monster();

		// The footman is not the modifier's owner. The expected value adds 5 * 2 to a base of 5,
		// so the modifier also reaches this other unit.
		Assert.Equal(5 + 5 * 2, footman.GetAttackDamage());
	}

	[Fact]
	public void SelfDamagePerMissingHpModifierRaisesTheUnitsAttackAsItLosesHealth()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWith(battle, "RoomStateSelfDamagePerMissingHp", "\"paramInt\":2");

		battle.PlayEffect(BattleFixture.Effect("CardEffectDamage", "Room", "Monsters", "\"paramInt\":3"));

		// 3 damage takes the unit from 20 to 17 health. The 3 missing HP at 2 each add 6, for an
		// attack of 11.
		Assert.Equal(17, unit.GetHP());
		Assert.Equal(5 + 3 * 2, unit.GetAttackDamage());
	}

	[Fact]
	public void SelfDamagePerGoldModifierRaisesTheUnitsAttackByTheGoldHeld()
	{
		using BattleFixture battle = new BattleFixture();
		int gold = battle.Managers.GetSaveManager().GetGold();

		CharacterState unit = UnitWith(battle, "RoomStateSelfDamagePerGoldModifier", "\"paramInt\":1,\"paramInt2\":5");

		// The modifier adds paramInt 1 for every paramInt2 of 5 gold. Integer division drops any
		// remainder, so 12 gold adds 2.
		Assert.Equal(5 + gold / 5, unit.GetAttackDamage());
	}

	[Fact]
	public void MagicalPowerModifierStrengthensSpellsAndAUnitThatScalesWithIt()
	{
		using BattleFixture battle = new BattleFixture();
		// Both modifiers sit on one unit, joined by a comma inside the roomModifiers array.
		CharacterState unit = UnitWithModifiers(battle, Modifier("RoomStateMagicalPowerModifier", "\"paramCardUpgradeData\":{\"bonusDamage\":2}") + "," + Modifier("RoomStateSelfDamagePerMagicPowerModifier", "\"paramInt\":1"));
		CharacterState hero = battle.Hero();
		int hp = hero.GetHP();

		battle.PlayEffect(BattleFixture.Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":1"));

		// The spell's 1 damage plus a bonusDamage of 2 takes 3 from the hero.
		Assert.Equal(hp - 3, hero.GetHP());
		Assert.Equal(5 + 2 + 2, unit.GetAttackDamage());
	}

	[Fact]
	public void EnergyAndHandSizeModifiersChangeTheNextTurnsEnergyAndDraw()
	{
		using BattleFixture battle = new BattleFixture();
		// Both baselines are read before the unit is spawned. EndTurn then plays through to the
		// next player turn, where the new values show.
		int energy = battle.Managers.GetAllGameData().GetBalanceData().GetStartOfTurnEnergy();
		int handSize = battle.Managers.GetCombatManager().GetStartOfTurnCards(false);
		UnitWithModifiers(battle, Modifier("RoomStateEnergyModifier", "\"paramInt\":2") + "," + Modifier("RoomStateHandSizeModifier", "\"paramInt\":1"));

		RelicTestKit.EndTurn(battle);

		Assert.Equal(energy + 2, Energy(battle));
		Assert.Equal(handSize + 1, battle.Cards.GetNumCardsInHand());
	}

	[Fact]
	public void AddEffectPreCombatModifierRunsItsEffectsInTheRoomBeforeCombat()
	{
		using BattleFixture battle = new BattleFixture();
		// paramCardEffectData holds one effect that gives 2 armor. The effect runs when combat
		// happens at the end of the turn.
		CharacterState unit = UnitWith(battle, "RoomStateAddEffectPreCombatModifier", "\"paramCardEffectData\":[" + AddStatus("armor", 2) + "]");

		RelicTestKit.EndTurn(battle);

		Assert.Equal(2, unit.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AddEffectPostCombatModifierRunsItsEffectsInTheRoomAfterCombat()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWith(battle, "RoomStateAddEffectPostCombatModifier", "\"paramCardEffectData\":[" + AddStatus("armor", 2) + "]");

		RelicTestKit.EndTurn(battle);

		Assert.Equal(2, unit.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void DamageAllPostCombatModifierDamagesEveryUnitInTheRoomAfterCombat()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWith(battle, "RoomStateDamageAllPostCombatModifier", "\"paramInt\":4");

		RelicTestKit.EndTurn(battle);

		// The modifier deals its paramInt of 4 after combat, taking the unit from 20 to 16.
		Assert.Equal(20 - 4, unit.GetHP());
	}

	[Fact]
	public void AddStatusEffectOnStatusAppliedModifierAddsBonusStacksOfTheStatusGiven()
	{
		using BattleFixture battle = new BattleFixture();
		// Giving armor adds paramInt 2 bonus stacks. Giving regen adds none, as the checks below
		// show.
		CharacterState unit = UnitWith(battle, "RoomStateAddStatusEffectOnStatusApplied", "\"paramInt\":2,\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":1}]");

		battle.PlayEffect(AddStatus("armor", 1));
		battle.PlayEffect(AddStatus("regen", 1));

		Assert.Equal(1 + 2, unit.GetStatusEffectStacks("armor"));
		Assert.Equal(1, unit.GetStatusEffectStacks("regen"));
	}

	[Fact]
	public void ModifyTriggerCountModifierFiresTheTriggerMoreOften()
	{
		using BattleFixture battle = new BattleFixture();
		// OnSpawn triggers in the room fire once more.
		UnitWith(battle, "RoomStateModifyTriggerCount", "\"paramTrigger\":\"OnSpawn\",\"paramInt\":1");
		// The spawner gains 1 armor each time its OnSpawn trigger fires, so 2 stacks show that it
		// fired twice.
		string character = "{\"id\":\"char-test-spawner\",\"attackDamage\":1,\"health\":10,\"size\":1,\"triggers\":[{\"trigger\":\"OnSpawn\",\"effects\":[" + BattleFixture.Effect("CardEffectAddStatusEffect", "Self", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":1}]") + "]}]}";

		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":" + character + "}", 0, "Monster");

		Assert.Equal(2, battle.Units(Team.Type.Monsters)[^1].GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void NewMoonAlwaysActiveModifierMakesItsRoomCountAsNewMoon()
	{
		using BattleFixture battle = new BattleFixture();
		UnitWith(battle, "RoomStateNewMoonAlwaysActiveModifier");
		battle.PlayEffect(BattleFixture.Effect("CardEffectSetMoonPhase", "Room", "None", "\"paramInt\":2"));
		PlayerManager player = battle.Managers.GetPlayerManager();

		// The two checks differ only in the last integer argument: 0 must match the new moon and 1
		// must not.
		Assert.True(player.CurrentMoonPhaseMatches(PlayerManager.MoonPhase.New, PlayerManager.MoonPhaseModifierMode.Additive, 0, battle.Managers.GetCoreManagers()));
		Assert.False(player.CurrentMoonPhaseMatches(PlayerManager.MoonPhase.New, PlayerManager.MoonPhaseModifierMode.Additive, 1, battle.Managers.GetCoreManagers()));
	}

	[Fact]
	public void ConduitModifierGivesSpellsInTheRoomItsMagicPower()
	{
		using BattleFixture battle = new BattleFixture();
		// The spell's 1 damage plus the modifier's 2 takes 3 from the hero.
		UnitWith(battle, "RoomStateConduitModifier", "\"paramInt\":2,\"paramCardUpgradeData\":{}");
		CharacterState hero = battle.Hero();
		int hp = hero.GetHP();

		battle.PlayEffect(BattleFixture.Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":1"));

		Assert.Equal(hp - 3, hero.GetHP());
	}

	/// <summary>
	/// Raises the room's corruption by the amount given, with a corrupting card played there.
	/// </summary>
	private static void Corrupt(BattleFixture battle, int amount)
	{
		// The room's maximum corruption is raised first, then a zero-cost spell with the
		// corruption trait is played.
		battle.PlayEffect(BattleFixture.Effect("CardEffectAdjustRoomMaxCorruption", "Room", "None", "\"paramInt\":" + amount));
		// The card's corruption comes from its trait, with the same amount; the armor effect is
		// the card's only effect.
		battle.Play(battle.AddToHandJson("{\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"traits\":[{\"traitStateName\":\"CardTraitCorruptState\",\"paramInt\":" + amount + "}],\"effects\":[" + AddStatus("armor", 1) + "]}"));
	}

	[Fact]
	public void FriendlyDamagePerCorruptionModifierRaisesThePlayersUnitsAttackWithTheRoomsCorruption()
	{
		using BattleFixture battle = new BattleFixture();
		UnitWith(battle, "RoomStateFriendlyDamagePerCorruptionModifier", "\"paramInt\":2");
		CharacterState footman = battle.Monster();

		Corrupt(battle, 3);

		Assert.Equal(3, battle.Managers.GetRoomManager().GetRoom(0).GetCurrentCorruption());
		// 3 corruption at 2 each raises the footman's attack from 5 to 11.
		Assert.Equal(5 + 3 * 2, footman.GetAttackDamage());
	}

	[Fact]
	public void SelfDamagePerCorruptionModifierRaisesOnlyItsOwnersAttack()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWith(battle, "RoomStateSelfDamagePerCorruptionModifier", "\"paramInt\":2");
		CharacterState footman = battle.Monster();

		Corrupt(battle, 3);

		Assert.Equal(5 + 3 * 2, unit.GetAttackDamage());
		// This modifier changes only its owner's attack, so the footman keeps its base of 5.
		Assert.Equal(5, footman.GetAttackDamage());
	}
}
