using System.Linq;
using Xunit;
using static BattleFixture;

/// <summary>
/// Cards and unit abilities aimed at a unit as the player aims them: the card (or the unit's ability
/// button) clicked, then the unit.
/// </summary>
public class AimingTests
{
	private static void Click(BattleFixture battle, LansaLix.IGameUIComponent selectable)
	{
		InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, selectable);
		battle.Settle();
	}

	private static void Aim(BattleFixture battle, CardState card, CharacterState unit)
	{
		Click(battle, battle.Managers.GetHandUI().GetCardUIList().Single(cardUI => cardUI.GetCardState() == card).SelectableUI);
		Click(battle, unit.GetCharacterUI().GetComponent<GameUISelectableButton>());
	}

	private static CardState Card(BattleFixture battle, string cardType, string effect)
	{
		return battle.AddToHandJson("{\"cost\":0,\"cardType\":\"" + cardType + "\",\"targetsRoom\":true,\"effects\":[" + effect + "]}");
	}

	/// <summary>
	/// A unit of the player's whose ability (a targetless one or not) has the effect given, past the
	/// deployment turn, when abilities can't be used.
	/// </summary>
	private static CharacterState Adept(BattleFixture battle, string abilityEffect, bool targetless)
	{
		string ability = "{\"cost\":0,\"cardType\":\"Spell\",\"isUnitAbility\":true,\"targetsRoom\":true,\"targetless\":" + targetless.ToString().ToLower() + ",\"effects\":[" + abilityEffect + "]}";
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":{\"id\":\"char-test-adept\",\"attackDamage\":1,\"health\":50,\"size\":1,\"unitAbility\":" + ability + "}}", 0, "Monster");
		CharacterState adept = battle.Units(Team.Type.Monsters)[^1];
		RelicTestKit.EndTurn(battle);
		return adept;
	}

	[Fact]
	public void ASpellAimedAtAUnitHitsThatUnitAlone()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState front = battle.Hero();
		CharacterState back = battle.Hero();
		CardState spell = Card(battle, "Spell", Effect("CardEffectDamage", "DropTargetCharacter", "Heroes", "\"paramInt\":1"));

		Aim(battle, spell, back);

		Assert.Equal(front.GetMaxHP(), front.GetHP());
		Assert.Equal(back.GetMaxHP() - 1, back.GetHP());
	}

	[Fact]
	public void AUnitOfTheWrongTeamIsRefusedBeforeTheCardIsPlayed()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState raider = battle.Hero();
		CharacterState footman = battle.Monster();
		CardState spell = Card(battle, "Spell", Effect("CardEffectKill", "DropTargetCharacter", "Heroes"));

		Aim(battle, spell, footman);
		battle.Game.Do("look");

		Assert.Contains(spell, battle.Cards.GetHand());
		Assert.True(raider.IsAlive && footman.IsAlive);
		Assert.Contains("messageLabel: InvalidTarget", battle.Game.Output);
	}

	[Fact]
	public void TheSingleToTeamRelicSpreadsAMonsterSpellAimedAtAUnitToItsTeam()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_TestSingleToTeam", """{"effectClassName":"RelicEffectMonsterSpellSingleToTeamTargeting"}"""));
		CharacterState aimed = battle.Monster();
		CharacterState other = battle.Monster();
		CardState spell = Card(battle, "MonsterSpell", Effect("CardEffectAddStatusEffect", "DropTargetCharacter", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]"));

		Aim(battle, spell, aimed);

		Assert.Equal(2, aimed.GetStatusEffectStacks("armor"));
		Assert.Equal(2, other.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AUnitsAbilityIsActivatedByItsButtonAndAimedAtAUnit()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectDamage", "DropTargetCharacter", "Heroes", "\"paramInt\":2"), false);
		CharacterState raider = battle.Hero();

		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		Assert.Equal(raider.GetMaxHP(), raider.GetHP());
		Click(battle, raider.GetCharacterUI().GetComponent<GameUISelectableButton>());

		Assert.Equal(raider.GetMaxHP() - 2, raider.GetHP());
	}

	[Fact]
	public void AnAbilityThatNeedsNoTargetIsActivatedAtOnceInItsUnitsRoom()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]"), true);
		battle.Managers.GetRoomManager().SetSelectedRoom(1);

		Click(battle, adept.GetCharacterUI().GetAbilityButton());

		Assert.Equal(2, adept.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AnAbilitysCooldownWearsOffAStackATurn()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]"), true);
		battle.PlayEffect(Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"cooldown\",\"count\":1}]"));
		Assert.False(adept.CanActivateUnitAbility());

		RelicTestKit.EndTurn(battle);
		Click(battle, adept.GetCharacterUI().GetAbilityButton());

		Assert.Equal(2, adept.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void ACardAddedToTheDiscardPileInBattleLandsThere()
	{
		using BattleFixture battle = new BattleFixture();
		CardState card = battle.AddToHandJson("{\"id\":\"card-torch\",\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddUpgradedCopy", "Room", "None", "\"paramInt\":" + (int)CardPile.DiscardPile) + "]}");

		Assert.True(battle.Play(card));

		Assert.Contains(battle.Cards.GetDiscardPile(), copy => copy != card && copy.GetCardDataID() == "card-torch");
	}
}
