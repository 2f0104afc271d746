/*
 * Battles are driven through BattleFixture the way the player drives them: each click goes to
 * InputManager as a Clicked input on a card's selectable or a unit's button, and the frames then
 * run out before the next step. Card builds 0-cost cards from raw effect JSON, while Adept spawns
 * a unit whose ability is itself a card and then ends a turn. Each test checks the outcome on hit
 * points, status stacks, the hand or the game's text output, never on the targeting code itself.
 */
using System.Linq;
using Xunit;
using static BattleFixture;

/// <summary>
/// Cards and unit abilities aimed at a unit as the player aims them: the card (or the unit's ability
/// button) clicked, then the unit.
/// </summary>
public class AimingTests
{
	/// <summary>
	/// Settle after every click lets the effects resolve and clears any message, so an assertion or
	/// a following click never runs against a half-played card.
	/// </summary>
	private static void Click(BattleFixture battle, LansaLix.IGameUIComponent selectable)
	{
		InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, selectable);
		battle.Settle();
	}

	private static void Aim(BattleFixture battle, CardState card, CharacterState unit)
	{
		// The hand UI is searched by CardState reference; Single throws when the card's UI is
		// missing or found twice, which fails the test at once.
		Click(battle, battle.Managers.GetHandUI().GetCardUIList().Single(cardUI => cardUI.GetCardState() == card).SelectableUI);
		Click(battle, unit.GetCharacterUI().GetComponent<GameUISelectableButton>());
	}

	private static CardState Card(BattleFixture battle, string cardType, string effect)
	{
		// The effect text is spliced in raw, so several effects joined with a comma give a card
		// with several effects, as the test for a first effect that doesn't aim uses.
		return battle.AddToHandJson("{\"cost\":0,\"cardType\":\"" + cardType + "\",\"targetsRoom\":true,\"effects\":[" + effect + "]}");
	}

	/// <summary>
	/// A unit of the given team (the player's by default) whose ability (a targetless one or not) has
	/// the effect given and the cooldown fields given, past the deployment turn, when abilities can't be used.
	/// </summary>
	private static CharacterState Adept(BattleFixture battle, string abilityEffect, bool targetless, string cooldowns = "", Team.Type team = Team.Type.Monsters)
	{
		// bool.ToString gives "True" or "False", hence ToLower for JSON. The cooldowns text is
		// spliced straight after that value, so it must start with a comma, e.g.
		// ",\"cooldownAfterActivated\":2" gives "targetless":true,"cooldownAfterActivated":2.
		string ability = "{\"cost\":0,\"cardType\":\"Spell\",\"isUnitAbility\":true,\"targetsRoom\":true,\"targetless\":" + targetless.ToString().ToLower() + cooldowns + ",\"effects\":[" + abilityEffect + "]}";
		string spawn = team == Team.Type.Monsters ? "Monster" : "Hero";
		// Monsters come from a Monster card and heroes from a Spell card, each spawning the inline
		// character with 50 health in room 0 and the ability card above as its unitAbility.
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawn" + spawn + "\",\"targetTeamType\":\"" + team + "\",\"paramCharacterData\":{\"id\":\"char-test-adept\",\"nameKey\":\"Adept\",\"attackDamage\":1,\"health\":50,\"size\":1,\"unitAbility\":" + ability + "}}", 0, team == Team.Type.Monsters ? "Monster" : "Spell");
		// The newly spawned unit is the last of its team in room 0.
		CharacterState adept = battle.Units(team)[^1];
		RelicTestKit.EndTurn(battle);
		return adept;
	}

	[Fact]
	public void ASpellAimedAtAUnitHitsThatUnitAlone()
	{
		using BattleFixture battle = new BattleFixture();
		// Two raiders in one room: only the back one is aimed at, so the front one keeping full
		// health shows the damage went to the aimed unit alone.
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

		// The footman is on the Monsters team while the effect wants Heroes, so the aim is
		// refused; "look" puts the refusal into the game's output for the check below.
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
		// The relic is added to the save before the spell is aimed, so its targeting rule is
		// already in force when the card is played.
		battle.Managers.GetSaveManager().AddRelic(RelicTestKit.Relic<CollectableRelicData>("Relic_TestSingleToTeam", """{"effectClassName":"RelicEffectMonsterSpellSingleToTeamTargeting"}"""));
		CharacterState aimed = battle.Monster();
		CharacterState other = battle.Monster();
		CardState spell = Card(battle, "MonsterSpell", Effect("CardEffectAddStatusEffect", "DropTargetCharacter", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]"));

		Aim(battle, spell, aimed);

		Assert.Equal(2, aimed.GetStatusEffectStacks("armor"));
		// Only the aimed unit was clicked, so the second unit's 2 stacks come from the relic
		// spreading the spell to the team.
		Assert.Equal(2, other.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AUnitsAbilityIsActivatedByItsButtonAndAimedAtAUnit()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectDamage", "DropTargetCharacter", "Heroes", "\"paramInt\":2"), false);
		CharacterState raider = battle.Hero();

		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		// After the ability button alone nothing has been hit yet: the ability waits for a unit to
		// be clicked.
		Assert.Equal(raider.GetMaxHP(), raider.GetHP());
		Click(battle, raider.GetCharacterUI().GetComponent<GameUISelectableButton>());

		Assert.Equal(raider.GetMaxHP() - 2, raider.GetHP());
	}

	[Fact]
	public void AnAbilityThatNeedsNoTargetIsActivatedAtOnceInItsUnitsRoom()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]"), true);
		// Room 1 is selected while the adept stands in room 0, so armor landing on the adept shows
		// the ability acts in its unit's room and not the selected one.
		battle.Managers.GetRoomManager().SetSelectedRoom(1);

		Click(battle, adept.GetCharacterUI().GetAbilityButton());

		Assert.Equal(2, adept.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void AnAbilityWaitsOutItsCooldownAfterEachActivation()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"lifelink\",\"count\":2}]"), true, ",\"cooldownAfterActivated\":2");
		// Trace with a cooldown of 2: this click activates (2 stacks), the next in the same turn
		// is refused, after one end of turn it is still refused, and only after a second end of
		// turn does it activate again, giving 4.
		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		RelicTestKit.EndTurn(battle);
		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		Assert.Equal(2, adept.GetStatusEffectStacks("lifelink"));

		RelicTestKit.EndTurn(battle);
		Click(battle, adept.GetCharacterUI().GetAbilityButton());

		Assert.Equal(4, adept.GetStatusEffectStacks("lifelink"));
	}

	[Fact]
	public void AnAbilityFromTheUnitsDataWaitsOutItsSpawnCooldown()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState adept = Adept(battle, Effect("CardEffectAddStatusEffect", "Room", "Monsters", "\"paramStatusEffects\":[{\"statusId\":\"lifelink\",\"count\":2}]"), true, ",\"cooldownAtSpawn\":2");
		// Adept has already ended one turn; this click and the one after the next end of turn are
		// both refused (0 stacks), and only after another end of turn does the ability work.
		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		RelicTestKit.EndTurn(battle);
		Click(battle, adept.GetCharacterUI().GetAbilityButton());
		Assert.Equal(0, adept.GetStatusEffectStacks("lifelink"));

		RelicTestKit.EndTurn(battle);
		Click(battle, adept.GetCharacterUI().GetAbilityButton());

		Assert.Equal(2, adept.GetStatusEffectStacks("lifelink"));
	}

	[Fact]
	public void AnEnemysAbilityIsNotOfferedToThePlayer()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState enemy = Adept(battle, Effect("CardEffectAddStatusEffect", "Room", "Heroes", "\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]"), true, "", Team.Type.Heroes);

		// No button named Ability_ plus the enemy's name is offered, so Click returns false and no
		// armor is added.
		Assert.False(battle.Game.Session.Click("Ability_" + enemy.GetName()));
		Assert.Equal(0, enemy.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void ACardWhoseFirstEffectDoesntAimIsAimedAtAUnitOfItsTargetTeam()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState raider = battle.Hero();
		CharacterState footman = battle.Monster();
		// The first effect hits the whole room for 1 and the second the aimed hero for 2; aimed at
		// the footman the card stays in hand, aimed at the raider it deals 1 + 2 = 3.
		CardState spell = Card(battle, "Spell", Effect("CardEffectDamage", "Room", "Heroes", "\"paramInt\":1") + "," + Effect("CardEffectDamage", "DropTargetCharacter", "Heroes", "\"paramInt\":2"));

		Aim(battle, spell, footman);
		Assert.Contains(spell, battle.Cards.GetHand());
		Aim(battle, spell, raider);

		Assert.Equal(raider.GetMaxHP() - 3, raider.GetHP());
	}

	[Fact]
	public void ACardIsClickedByItsNameWhileAUnitOfThatNameStands()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Monster();
		CardState footmanCard = battle.Cards.AddCard(battle.Managers.GetAllGameData().FindCardData("card-footman"), CardPile.HandPile);

		// A footman already stands, yet "click Footman" takes the card: it leaves the hand and a
		// second footman is played.
		battle.Game.Do("click Footman");

		Assert.DoesNotContain(footmanCard, battle.Cards.GetHand());
		Assert.Equal(2, battle.Units(Team.Type.Monsters).Count(unit => unit.GetName() == "Footman"));
	}

	[Fact]
	public void ACardAddedToTheDiscardPileInBattleLandsThere()
	{
		using BattleFixture battle = new BattleFixture();
		// paramInt carries the target pile as its enum number; the fixed id lets the copy be found
		// by data id.
		CardState card = battle.AddToHandJson("{\"id\":\"card-torch\",\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddUpgradedCopy", "Room", "None", "\"paramInt\":" + (int)CardPile.DiscardPile) + "]}");

		Assert.True(battle.Play(card));

		// The copy is told apart from the card itself, which also goes to the discard pile after
		// being played.
		Assert.Contains(battle.Cards.GetDiscardPile(), copy => copy != card && copy.GetCardDataID() == "card-torch");
	}
}
