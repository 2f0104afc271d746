/*
 * Tests card effects on single units. Each test spawns a hero or a monster with the fixture, then
 * plays one effect that Effect builds from a name, a target mode, a team and extra JSON params.
 * PlayEffect must return true, and then the unit's HP, attack or status stacks are read. Expected
 * values are written as base plus change. They assume the front hero starts at 8 HP and the
 * footman at 6 HP with 5 attack.
 */
using Xunit;
using static BattleFixture;

/// <summary>
/// Card effects that hurt, heal, change or remove units, each played from a card in the first battle.
/// </summary>
public class CardEffectTests
{
	/// <summary>
	/// JSON for a paramStatusEffects list holding three armor stacks. The add test and both
	/// multiply tests share it.
	/// </summary>
	private const string Armor3 = "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":3}]";

	[Fact]
	public void DamageHurtsTheFrontEnemy()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState hero = battle.Hero();

		Assert.True(battle.PlayEffect(Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":3")));

		// 8 HP less 3 damage leaves 5.
		Assert.Equal(8 - 3, hero.GetHP());
	}

	[Fact]
	public void HealMendsAWoundedUnit()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		// The footman is damaged first so the heal isn't capped: 6 - 4 = 2, then + 3 = 5, which
		// stays under its max of 6.
		battle.PlayEffect(Effect("CardEffectDamage", "FrontInRoom", "Monsters", "\"paramInt\":4"));

		Assert.True(battle.PlayEffect(Effect("CardEffectHeal", "FrontInRoom", "Monsters", "\"paramInt\":3")));

		Assert.Equal(6 - 4 + 3, footman.GetHP());
	}

	[Fact]
	public void AddStatusEffectGivesStacks()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectAddStatusEffect", "FrontInRoom", "Monsters", Armor3)));

		Assert.Equal(3, footman.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void MultiplyAllStatusEffectsMultipliesTheStacks()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "FrontInRoom", "Monsters", Armor3));

		Assert.True(battle.PlayEffect(Effect("CardEffectMultiplyAllStatusEffects", "FrontInRoom", "Monsters", "\"paramInt\":2")));

		// 3 armor stacks times 2 gives 6.
		Assert.Equal(6, footman.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void MultiplyAllPositiveStatusEffectsMultipliesTheBuffs()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "FrontInRoom", "Monsters", Armor3));

		Assert.True(battle.PlayEffect(Effect("CardEffectMultiplyAllPositiveStatusEffects", "FrontInRoom", "Monsters", "\"paramInt\":3")));

		// Armor counts as a positive status here: 3 stacks times 3 gives 9.
		Assert.Equal(9, footman.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void KillSacrificesTheTarget()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Hero();

		Assert.True(battle.PlayEffect(Effect("CardEffectKill", "FrontInRoom", "Heroes")));

		Assert.Empty(battle.Units(Team.Type.Heroes));
	}

	[Fact]
	public void SacrificeRemovesTheUnit()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectSacrifice", "FrontInRoom", "Monsters")));

		Assert.Empty(battle.Units(Team.Type.Monsters));
	}

	[Fact]
	public void SetHealthSetsTheCurrentHealth()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState hero = battle.Hero();

		Assert.True(battle.PlayEffect(Effect("CardEffectSetHealth", "FrontInRoom", "Heroes", "\"paramInt\":1")));

		Assert.Equal(1, hero.GetHP());
		// Only the current HP changes: it becomes 1 while the max stays at 8.
		Assert.Equal(8, hero.GetMaxHP());
	}

	[Fact]
	public void BuffDamageRaisesAttack()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectBuffDamage", "FrontInRoom", "Monsters", "\"paramInt\":4")));

		// 5 attack plus 4 gives 9.
		Assert.Equal(5 + 4, footman.GetAttackDamage());
	}

	[Fact]
	public void BuffMaxHealthRaisesMaxAndCurrentHealth()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectBuffMaxHealth", "FrontInRoom", "Monsters", "\"paramInt\":4")));

		// The footman was at full HP, so both max and current go from 6 to 10.
		Assert.Equal(6 + 4, footman.GetMaxHP());
		Assert.Equal(6 + 4, footman.GetHP());
	}

	[Fact]
	public void AddTempSwapStatsSwapsAttackAndHealth()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectAddTempSwapStats", "FrontInRoom", "Monsters")));

		// The values trade places: attack takes the old max HP of 6, and max HP takes the old
		// attack of 5.
		Assert.Equal(6, footman.GetAttackDamage());
		Assert.Equal(5, footman.GetMaxHP());
	}

	[Fact]
	public void AddCardUpgradeToUnitsUpgradesTheUnit()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectAddCardUpgradeToUnits", "FrontInRoom", "Monsters", "\"paramCardUpgradeData\":\"Sharpen\"")));

		// The assert expects the Sharpen upgrade to add 2 attack: 5 becomes 7.
		Assert.Equal(5 + 2, footman.GetAttackDamage());
	}

	[Fact]
	public void AddTempCardUpgradeToUnitsUpgradesTheUnit()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectAddTempCardUpgradeToUnits", "FrontInRoom", "Monsters", "\"paramCardUpgradeData\":\"Warden_Bulwark1\"")));

		// The assert expects Warden_Bulwark1 to add 5 max HP: 6 becomes 11.
		Assert.Equal(6 + 5, footman.GetMaxHP());
	}

	[Fact]
	public void SpawnHeroBringsAnEnemyIn()
	{
		using BattleFixture battle = new BattleFixture();

		// Hero takes a room index and a character name. The unit's source data name proves which
		// character spawned.
		CharacterState hero = battle.Hero(1, "Character_Archer");

		Assert.Equal("Character_Archer", hero.GetSourceCharacterData().name);
	}

	[Fact]
	public void SpawnMonsterPlaysTheUnit()
	{
		using BattleFixture battle = new BattleFixture();

		CharacterState golem = battle.Monster(1, "Character_Golem");

		Assert.Equal(20, golem.GetHP());
	}

	[Fact]
	public void AttackWithUnitMakesTheUnitAttackNow()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState hero = battle.Hero();
		battle.Monster();

		// The footman attacks at once, without a turn passing: the hero goes from 8 to 8 - 5 = 3.
		Assert.True(battle.PlayEffect(Effect("CardEffectAttackWithUnit", "FrontInRoom", "Monsters")));

		Assert.Equal(8 - 5, hero.GetHP());
	}
}
