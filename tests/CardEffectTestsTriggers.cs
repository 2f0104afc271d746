/*
 * Tests effects tied to unit triggers. UnitWithTrigger spawns an inline test character, with 4
 * attack and 10 HP, that carries the given trigger and effects. ReplayTurnBegin fires a unit's
 * OnTurnBegin trigger again straight away, so trigger effects can be checked without ending a
 * turn. Where a footman was spawned first, the test unit stands behind it, and the replay targets
 * BackInRoom.
 */
using Xunit;
using static BattleFixture;

/// <summary>
/// Card effects on units' triggers, and effects that act for the unit whose trigger carries them
/// (their "self"), fired from a card in the first battle.
/// </summary>
public class CardEffectTestsTriggers
{
	/// <summary>
	/// The trigger enum is cast to int because the replay effect takes it through paramInt.
	/// </summary>
	private static readonly int OnTurnBegin = (int)CharacterTriggerData.Trigger.OnTurnBegin;

	/// <summary>
	/// Raw JSON for an effect that gives the trigger's own unit 2 armor. It is used as a trigger
	/// payload to show the trigger fired.
	/// </summary>
	private const string SelfArmor2 = "{\"effectStateName\":\"CardEffectAddStatusEffect\",\"targetMode\":\"Self\",\"targetTeamType\":\"Monsters\",\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]}";

	/// <summary>
	/// A unit of the player's whose character has the trigger given, fired by the effects given.
	/// </summary>
	private static CharacterState UnitWithTrigger(BattleFixture battle, string trigger, string effect, int room = 0)
	{
		// The test character's 4 attack and 10 HP are the amounts AddStatsFromSelf hands on to the
		// footman.
		string character = "{\"id\":\"char-test-trigger\",\"attackDamage\":4,\"health\":10,\"size\":1,\"canAttack\":true,\"triggers\":[{\"trigger\":\"" + trigger + "\",\"effects\":[" + effect + "]}]}";
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":" + character + "}", room, "Monster");
		// The last unit in the room's list is the unit just spawned.
		return battle.Units(Team.Type.Monsters, room)[^1];
	}

	private static string ReplayTurnBegin(string targetMode = "FrontInRoom")
	{
		// Defaults to the front unit. Tests with a footman in front pass BackInRoom to reach the
		// test unit.
		return Effect("CardEffectReplayTrigger", targetMode, "Monsters", "\"paramInt\":" + OnTurnBegin);
	}

	[Fact]
	public void ReplayTriggerFiresTheUnitsTriggerAgain()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState unit = UnitWithTrigger(battle, "OnTurnBegin", SelfArmor2);

		Assert.True(battle.PlayEffect(ReplayTurnBegin()));

		Assert.Equal(2, unit.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AddTriggerGivesTheUnitTheCardsTrigger()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		// The card's AddTrigger effect gives its effectTriggers entry to the front footman. The
		// replay then fires it, which gives the footman 2 armor.
		CardState card = battle.AddToHandJson("{\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddTrigger", "FrontInRoom", "Monsters") + "],\"effectTriggers\":[{\"trigger\":\"OnTurnBegin\",\"effects\":[" + SelfArmor2 + "]}]}");
		Assert.True(battle.Play(card));

		battle.PlayEffect(ReplayTurnBegin());

		Assert.Equal(2, footman.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void DespawnCharacterTakesTheUnitWhoseTriggerItIsAway()
	{
		using BattleFixture battle = new BattleFixture();
		// The trigger's effect targets Self, so the replay makes the unit remove itself, which
		// leaves the room empty.
		UnitWithTrigger(battle, "OnTurnBegin", Effect("CardEffectDespawnCharacter", "Self", "Monsters", "\"paramInt\":1"));

		Assert.True(battle.PlayEffect(ReplayTurnBegin()));

		Assert.Empty(battle.Units(Team.Type.Monsters));
	}

	[Fact]
	public void AddStatsFromSelfGivesTheUnitsStatsToTheOthers()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		UnitWithTrigger(battle, "OnTurnBegin", Effect("CardEffectAddStatsFromSelf", "Room", "Monsters"));

		Assert.True(battle.PlayEffect(ReplayTurnBegin("BackInRoom")));

		Assert.Equal(5 + 4, footman.GetAttackDamage());
		// The footman gains the test unit's stats: attack 5 + 4 = 9 and max HP 6 + 10 = 16.
		Assert.Equal(6 + 10, footman.GetMaxHP());
	}

	[Fact]
	public void TransferAttackFromUnitGivesTheTargetsAttackToTheFrontUnit()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState front = battle.Monster();
		battle.Monster(0, "Character_Sapper");

		Assert.True(battle.PlayEffect(Effect("CardEffectTransferAttackFromUnit", "BackInRoom", "Monsters", "\"paramInt\":0")));

		// The sapper at the back gives its attack to the front footman: 5 + 3 = 8 means the sapper
		// has 3 attack.
		Assert.Equal(5 + 3, front.GetAttackDamage());
	}

	[Fact]
	public void CopyCardUpgradesToUnitsGivesTheUnitsCardUpgradesToTheOthers()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		UnitWithTrigger(battle, "OnTurnBegin", Effect("CardEffectCopyCardUpgradesToUnits", "Room", "Monsters"));
		// A permanent Sharpen goes on the back test unit. Its replayed trigger then copies that
		// upgrade to the footman, giving 5 + 2 attack.
		battle.PlayEffect(Effect("CardEffectAddCardUpgradeToUnits", "BackInRoom", "Monsters", "\"paramCardUpgradeData\":\"Sharpen\",\"additionalParamInt1\":" + (int)UnitUpgradeLifetime.Permanent));

		Assert.True(battle.PlayEffect(ReplayTurnBegin("BackInRoom")));

		Assert.Equal(5 + 2, footman.GetAttackDamage());
	}

	[Fact]
	public void AttachEquipmentEquipsTheUnitAndBuffEquipmentUpgradesIt()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		CardState equipment = battle.AddToHand("Equipment", Effect("CardEffectAttachEquipment", "FrontInRoom", "Monsters", "\"paramCardUpgradeData\":\"Warden_Bulwark1\""));

		Assert.True(battle.Play(equipment));
		Assert.Contains(equipment, footman.GetEquipment());

		Assert.True(battle.PlayEffect(Effect("CardEffectBuffEquipment", "FrontInRoom", "Monsters", "\"paramCardUpgradeData\":\"Sharpen\"")));
		Assert.Equal(5 + 2, footman.GetAttackDamage());
		// The buff raises the footman's attack by 2 and is recorded as one upgrade on the
		// equipment card itself.
		Assert.Single(equipment.GetCardStateModifiers().GetCardUpgrades());
	}

	[Fact]
	public void AddUnitCardPutsACopyOfTheUnitsCardInHand()
	{
		using BattleFixture battle = new BattleFixture();
		CardState footmanCard = battle.Cards.AddCard(battle.Managers.GetAllGameData().FindCardData("card-footman"), CardPile.HandPile);
		// The footman is played from its card, so the unit has a card that AddUnitCard can copy
		// into the hand pile.
		battle.Play(footmanCard);
		string addUnitCard = Effect("CardEffectAddUnitCard", "Self", "Monsters", "\"paramInt\":" + (int)CardPile.HandPile);
		battle.Play(battle.AddToHandJson("{\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddTrigger", "FrontInRoom", "Monsters") + "],\"effectTriggers\":[{\"trigger\":\"OnTurnBegin\",\"effects\":[" + addUnitCard + "]}]}"));

		Assert.True(battle.PlayEffect(ReplayTurnBegin()));

		Assert.Contains(battle.Cards.GetHand(), card => card.GetCardDataID() == "card-footman");
	}

	[Fact]
	public void AUnitsAllyDeathTriggerFiresWhenAnAllyInItsRoomDies()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Monster();
		CharacterState unit = UnitWithTrigger(battle, "OnAllyDeath", SelfArmor2);

		// Sacrificing the front footman fires the OnAllyDeath trigger of the test unit behind it
		// in the same room, which gives it 2 armor.
		Assert.True(battle.PlayEffect(Effect("CardEffectSacrifice", "FrontInRoom", "Monsters")));

		Assert.Equal(2, unit.GetStatusEffectStacks("armor"));
	}
}
