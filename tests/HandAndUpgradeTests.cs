/*
 * Covers the hand's view after a draw, a unit's turn-begin trigger, a unit's health label,
 * choosing a champion upgrade, the deck screen in battle, and copying an upgraded card. Most tests
 * run in a BattleFixture battle and use its statically imported Effect helper to build the effect
 * JSON that goes into PlayEffect calls and inline card or character JSON. The champion upgrade
 * test instead starts a run and grants the upgrade reward.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static BattleFixture;

/// <summary>
/// The hand's view after a draw, turn triggers, the units' stats, the champion upgrade's choices, the
/// deck screen in battle and the upgrades of a copied card.
/// </summary>
public class HandAndUpgradeTests
{
	/// <summary>
	/// JSON field naming the Sharpen upgrade, shared by the deck screen and copy tests.
	/// </summary>
	private const string Sharpen = "\"paramCardUpgradeData\":\"Sharpen\"";

	[Fact]
	public void AfterADrawInMidTurnTheHandsViewKeepsTheHandsOrder()
	{
		using BattleFixture battle = new BattleFixture();
		// A card with a null effect, held back to be played after the draw.
		CardState other = battle.AddToHand("Spell", Effect("CardEffectNULL", "Room", "None"));

		// A draw of one mid-turn, then playing the other card, changes the hand twice before the
		// comparison.
		Assert.True(battle.PlayEffect(Effect("CardEffectDraw", "Room", "None", "\"paramInt\":1")));
		Assert.True(battle.Play(other));

		// The hand's card states and the hand UI's cards must match one for one, in the same
		// order.
		Assert.Equal(battle.Cards.GetHand(), battle.Managers.GetHandUI().GetCardUIList().Select(card => card.GetCardState()));
	}

	[Fact]
	public void AUnitsTurnBeginTriggerFiresOnceATurn()
	{
		using BattleFixture battle = new BattleFixture();
		// A unit with attack 1 whose OnTurnBegin trigger buffs its own damage by 7.
		string character = "{\"id\":\"char-test-zealot\",\"attackDamage\":1,\"health\":30,\"size\":1,\"canAttack\":true,\"triggers\":[{\"trigger\":\"OnTurnBegin\",\"effects\":[" + Effect("CardEffectBuffDamage", "Self", "Monsters", "\"paramInt\":7") + "]}]}";
		battle.PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":" + character + "}", 1, "Monster");
		// The last monster in room 1 is the one just spawned.
		CharacterState zealot = battle.Units(Team.Type.Monsters, 1)[^1];

		RelicTestKit.EndTurn(battle);

		// One turn end should fire the trigger once: 1 + 7 = 8, whereas a double fire would give
		// 15.
		Assert.Equal(1 + 7, zealot.GetAttackDamage());
	}

	[Fact]
	public void PointingAtAUnitsHealthShowsItsMaximum()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();
		TMP_Text health = footman.GetCharacterUI().GetHealthBarUI().GetComponentsInChildren<TMP_Text>().Single(label => label.name == "healthLabel");

		battle.Game.Do("press PointerEnter Footman health");

		// The label reads current over maximum health, 6 of 6 for a fresh footman.
		Assert.Equal("6/6", health.text);
	}

	[Fact]
	public void AChampionUpgradeIsChosenByItsName()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.GrantBattleReward("Reward_ChampionUpgrade");
		// The last choice item on the upgrade screen; its object name is the upgrade's asset name.
		string chosen = game.Session.OpenScreens().Single(screen => screen.GetScreenName() == ScreenName.ChampionUpgrade).GetComponentsInChildren<UpgradeCardChoiceItem>()[^1].name;

		game.Do("click " + chosen);

		CardState champion = game.Managers.GetSaveManager().GetDeckState().Single(card => card.IsChampionCard());
		// The champion card must hold exactly one upgrade, named like the clicked item.
		Assert.Equal(chosen, Assert.Single(champion.GetCardStateModifiers().GetCardUpgrades()).GetAssetName());
	}

	[Fact]
	public void TheHudsDeckButtonLetsTheDeckScreenUpgradeCardBeChosenInBattle()
	{
		// The champion's card is both in hand and in the deck: the deck screen's is the one clicked.
		using BattleFixture battle = new BattleFixture();
		// This effect gives a temporary Sharpen to the card chosen on the deck screen.
		Assert.True(battle.PlayEffect(Effect("CardEffectAddTempCardUpgradeToDeckScreenChosenCard", "Room", "None", Sharpen)));

		battle.Game.Do("click deckButton", "click Warden");

		// Exactly one deck card may gain a temporary upgrade, and it must be the champion, so the
		// deck screen's copy was the one clicked.
		CardState upgraded = Assert.Single(battle.Managers.GetSaveManager().GetDeckState(), card => card.GetTemporaryCardStateModifiers().GetCardUpgrades().Count > 0);
		Assert.True(upgraded.IsChampionCard());
		Assert.False(battle.Game.IsOpen(ScreenName.Deck));
	}

	[Fact]
	public void ACopyKeepsItsOwnUpgradeAndTheSources()
	{
		using BattleFixture battle = new BattleFixture();
		// A card reusing the torch id whose effect adds an upgraded copy with Sharpen, with
		// paramInt 3 and copying the source's modifiers.
		CardState card = battle.AddToHandJson("{\"id\":\"card-torch\",\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddUpgradedCopy", "Room", "None", "\"paramInt\":3,\"copyModifiersFromSource\":true," + Sharpen) + "]}");
		CardUpgradeState sourceUpgrade = new CardUpgradeState();
		sourceUpgrade.Setup(battle.Managers.GetAllGameData().FindCardUpgradeData("Starter_Hearthkin"));
		// The source gets its own temporary upgrade so the copy can show it inherited.
		card.GetTemporaryCardStateModifiers().AddUpgrade(sourceUpgrade);

		Assert.True(battle.Play(card));

		CardState copy = Assert.Single(battle.Cards.GetHand(), inHand => inHand.GetCardDataID() == "card-torch");
		// The copy's upgrades are listed with Sharpen first, then the one copied from the source.
		Assert.Equal(new[] { "Sharpen", "Starter_Hearthkin" }, copy.GetTemporaryCardStateModifiers().GetCardUpgrades().Select(upgrade => upgrade.GetAssetName()));
	}
}
