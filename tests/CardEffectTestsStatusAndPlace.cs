/*
 * Tests effects that move status stacks, units or abilities. Stacks builds one JSON status entry,
 * and AddStatus wraps it in an add-status effect on the Monsters team for the given target mode.
 * Tests usually give a unit stacks with AddStatus first and then play the effect under test, so
 * the expected numbers follow from the stacks just added.
 */
using Xunit;
using static BattleFixture;

/// <summary>
/// Card effects that work on units' status effects, places and abilities, each played from a card in
/// the first battle.
/// </summary>
public class CardEffectTestsStatusAndPlace
{
	private static string Stacks(string statusId, int count)
	{
		// Produces a status object such as {"statusId":"armor","count":2} for paramStatusEffects
		// lists.
		return "{\"statusId\":\"" + statusId + "\",\"count\":" + count + "}";
	}

	private static string AddStatus(string targetMode, string statusId, int count)
	{
		return Effect("CardEffectAddStatusEffect", targetMode, "Monsters", "\"paramStatusEffects\":[" + Stacks(statusId, count) + "]");
	}

	[Fact]
	public void SynergizeStatusEffectsAddsTheSecondStatusForTheFirst()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		// The card's two effects run in order: 2 armor first, then the synergy. The assert of 2
		// regen means one regen stack per armor stack.
		CardState card = battle.AddToHand("Spell", AddStatus("FrontInRoom", "armor", 2), Effect("CardEffectSynergizeStatusEffects", "FrontInRoom", "Monsters", "\"paramStatusEffects\":[" + Stacks("armor", 1) + "," + Stacks("regen", 1) + "]"));

		Assert.True(battle.Play(card));

		Assert.Equal(2, footman.GetStatusEffectStacks("regen"));
	}

	[Fact]
	public void TransferAllStatusEffectsGathersTheRoomsStacksOnTheTarget()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState front = battle.Monster();
		CharacterState back = battle.Monster();
		// The Room target gives both monsters 2 armor. Gathering them onto the front unit gives 2
		// + 2 = 4, and the back unit keeps 0.
		battle.PlayEffect(AddStatus("Room", "armor", 2));

		Assert.True(battle.PlayEffect(Effect("CardEffectTransferAllStatusEffects", "FrontInRoom", "Monsters", "\"paramStatusEffects\":[" + Stacks("armor", 1) + "]")));

		Assert.Equal(4, front.GetStatusEffectStacks("armor"));
		Assert.Equal(0, back.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void TransferAllStatusEffectsFromUnitMovesTheUnitsStacksToAnEnemy()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState hero = battle.Hero();
		CharacterState footman = battle.Monster();
		battle.PlayEffect(AddStatus("FrontInRoom", "armor", 2));

		Assert.True(battle.PlayEffect(Effect("CardEffectTransferAllStatusEffectsFromUnit", "FrontInRoom", "Monsters", "\"paramInt\":0,\"paramStatusEffects\":[" + Stacks("armor", 1) + "]")));

		// The footman loses its 2 armor and the hero in front of it gains the same 2.
		Assert.Equal(0, footman.GetStatusEffectStacks("armor"));
		Assert.Equal(2, hero.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AdjustDragonsHoardPerStatusEffectCountsTheTargetsStacks()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Monster();
		battle.PlayEffect(AddStatus("FrontInRoom", "armor", 3));

		Assert.True(battle.PlayEffect(Effect("CardEffectAdjustDragonsHoardPerStatusEffect", "FrontInRoom", "Monsters", "\"paramInt\":2,\"paramStatusEffects\":[" + Stacks("armor", 1) + "]")));

		// 3 armor stacks times paramInt 2 gives 6 in the hoard, which starts at 0.
		Assert.Equal(6, battle.Managers.GetSaveManager().GetDragonsHoard());
	}

	[Fact]
	public void BumpMovesTheUnitUpAFloor()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectBump", "FrontInRoom", "Monsters", "\"paramInt\":1")));

		// paramInt 1 moves the footman from room 0 to room 1.
		Assert.Equal(1, footman.GetCurrentRoomIndex());
	}

	[Fact]
	public void FloorRearrangeMovesTheTargetToTheFront()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState front = battle.Monster();
		// The sapper is spawned second, so it stands behind and is the unit BackInRoom aims at.
		CharacterState back = battle.Monster(0, "Character_Sapper");

		Assert.True(battle.PlayEffect(Effect("CardEffectFloorRearrange", "BackInRoom", "Monsters")));

		Assert.Equal(new[] { back, front }, battle.Units(Team.Type.Monsters));
	}

	/// <summary>
	/// An inline ability card with no effects. Its id is read back to tell which ability the unit
	/// holds.
	/// </summary>
	private const string Ability = "\"paramCardData\":{\"id\":\"card-test-ability\",\"isUnitAbility\":true,\"effects\":[]}";

	[Fact]
	public void AddAbilityGivesTheUnitAnAbility()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectAddAbility", "FrontInRoom", "Monsters", Ability)));

		Assert.Equal("card-test-ability", footman.GetUnitAbility()?.GetID());
	}

	[Fact]
	public void SetUnitAbilityGivesTheUnitAnAbility()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectSetUnitAbility", "FrontInRoom", "Monsters", Ability)));

		Assert.Equal("card-test-ability", footman.GetUnitAbility()?.GetID());
	}

	[Fact]
	public void AddStatusToRoomScalingByCasterStatusCountScalesByTheAbilityUsersStacks()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster(1);
		RelicTestKit.EndTurn(battle);
		string effect = Effect("CardEffectAddStatusToRoomScalingByCasterStatusCount", "Room", "Monsters", "\"paramInt\":2,\"paramStatusEffects\":[" + Stacks("armor", 1) + "," + Stacks("regen", 1) + "]");
		battle.PlayEffect(Effect("CardEffectAddAbility", "FrontInRoom", "Monsters", "\"paramCardData\":{\"id\":\"card-test-ability\",\"isUnitAbility\":true,\"targetless\":true,\"effects\":[" + effect + "]}"), 1);
		// The footman gets 3 regen after the ability is attached. The expected armor is 3 × 2 = 6,
		// so regen is the status counted and armor the one added.
		battle.PlayEffect(AddStatus("FrontInRoom", "regen", 3), 1);

		Assert.True(footman.ActivateUnitAbility(battle.Cards));
		// Settle lets the ability's effect resolve before the stacks are read.
		battle.Settle();

		Assert.Equal(3 * 2, footman.GetStatusEffectStacks("armor"));
	}
}
