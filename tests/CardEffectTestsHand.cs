/*
 * Tests effects that take cards from piles or ask the player to pick a card in hand. Choice
 * effects stay pending after PlayEffect until the test clicks a card by name through
 * battle.Game.Do. AddTorch gives them a known card to pick. Counts of card-torch taken before and
 * after the play measure the change.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static BattleFixture;

/// <summary>
/// Card effects that take cards from the piles or have the player choose one in hand, each played from a
/// card in the first battle.
/// </summary>
public class CardEffectTestsHand
{
	private static CardState AddTorch(BattleFixture battle)
	{
		// A real Torch goes straight into the hand pile, so the choice effects have a card with a
		// clickable name.
		return battle.Cards.AddCard(battle.Managers.GetAllGameData().FindCardData("card-torch"), CardPile.HandPile);
	}

	private static int Torches(BattleFixture battle)
	{
		return battle.Cards.GetHand().Count(card => card.GetCardDataID() == "card-torch");
	}

	[Fact]
	public void DuplicateCardInHandCopiesTheChosenCard()
	{
		using BattleFixture battle = new BattleFixture();
		AddTorch(battle);
		int torches = Torches(battle);

		Assert.True(battle.PlayEffect(Effect("CardEffectDuplicateCardInHand", "Room", "None")));
		// The effect waits for a choice, and this click picks the Torch.
		battle.Game.Do("click Torch");

		Assert.Equal(torches + 1, Torches(battle));
	}

	[Fact]
	public void ChooseDiscardDiscardsTheChosenCard()
	{
		using BattleFixture battle = new BattleFixture();
		CardState torch = AddTorch(battle);

		Assert.True(battle.PlayEffect(Effect("CardEffectChooseDiscard", "Room", "None")));
		battle.Game.Do("click Torch");

		Assert.Contains(torch, battle.Cards.GetDiscardPile());
	}

	[Fact]
	public void RecursionDrawsAConsumedCardBack()
	{
		using BattleFixture battle = new BattleFixture();
		// The exhaust trait sends the card to the exhausted pile once played. Targetless lets Play
		// use it without a target.
		CardState spent = battle.AddToHandJson("{\"cost\":0,\"cardType\":\"Spell\",\"targetless\":true,\"effects\":[" + Effect("CardEffectNULL", "Room", "None") + "],\"traits\":[{\"traitStateName\":\"CardTraitExhaustState\"}]}");
		battle.Play(spent);
		Assert.Contains(spent, battle.Cards.GetExhaustedPile());

		// The target mode "Exhaust" points the effect at the exhausted pile, and paramInt 1 brings
		// back one card.
		Assert.True(battle.PlayEffect(Effect("CardEffectRecursion", "Exhaust", "None", "\"paramInt\":1")));

		Assert.Contains(spent, battle.Cards.GetHand());
	}

	[Fact]
	public void SpawnUnitFromDeckPlaysAUnitCardFromTheDrawPile()
	{
		using BattleFixture battle = new BattleFixture();

		Assert.True(battle.PlayEffect(Effect("CardEffectSpawnUnitFromDeck", "Room", "Monsters"), 1));

		CharacterState unit = Assert.Single(battle.Units(Team.Type.Monsters, 1));
		// The unit's spawner card is no longer in the draw pile, so the card really left the deck.
		Assert.DoesNotContain(unit.GetSpawnerCard(), battle.Cards.GetDrawPile());
	}

	[Fact]
	public void HealPyrePerEmberCostHealsByTheEmberSpent()
	{
		using BattleFixture battle = new BattleFixture();
		battle.Managers.GetPlayerManager().AdjustTowerHP(-10);
		CardState card = battle.AddToHandJson("{\"cost\":2,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectHealPyrePerEmberCost", "Room", "None", "\"paramInt\":3") + "]}");

		Assert.True(battle.Play(card));

		// The card costs 2 and heals 3 per ember: 50 - 10 + 3 × 2 = 46.
		Assert.Equal(50 - 10 + 3 * 2, battle.Managers.GetSaveManager().GetTowerHP());
	}

	[Fact]
	public void BalatroConvertCardTurnsTheCardIntoCopiesOfAnother()
	{
		using BattleFixture battle = new BattleFixture();
		string convert = Effect("CardEffectBalatroConvertCard", "Room", "None", "\"paramCardData\":\"Torch\",\"paramInt\":2");
		// The conversion sits on an OnUnplayedPositive card trigger, so it fires at the end of the
		// turn while the card is unplayed, not on a play.
		CardState card = battle.AddToHandJson("{\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"cardTriggers\":[{\"trigger\":\"OnUnplayedPositive\",\"cardEffects\":[" + convert + "]}]}");
		// Torches are counted across every pile, since the new copies may not land in hand.
		int torches = battle.Cards.GetAllCards(new List<CardState>()).Count(c => c.GetCardDataID() == "card-torch");

		RelicTestKit.EndTurn(battle);

		List<CardState> all = battle.Cards.GetAllCards(new List<CardState>());
		Assert.Equal(torches + 2, all.Count(c => c.GetCardDataID() == "card-torch"));
		Assert.Contains(card, battle.Cards.GetPurgedPile());
	}

	[Fact]
	public void NullDoesNothingButLetsTheCardBePlayed()
	{
		using BattleFixture battle = new BattleFixture();
		CardState card = battle.AddToHand("Spell", Effect("CardEffectNULL", "Room", "None"));
		int hand = battle.Cards.GetNumCardsInHand();

		Assert.True(battle.Play(card));

		// The hand drops by one because the played card moves to the discard pile.
		Assert.Equal(hand - 1, battle.Cards.GetNumCardsInHand());
		Assert.Contains(card, battle.Cards.GetDiscardPile());
	}
}
