/*
 * Tests effects that act on the player's cards, piles and run state rather than on a unit. Most
 * target "Room" with team "None". Some pass a room index as the second argument to PlayEffect.
 * Tests that need a known start either read the value before the play, or first set it with
 * another effect or a direct call. Pyre tests assume a tower of 50 HP.
 */
using Xunit;
using static BattleFixture;

/// <summary>
/// Card effects on the player's cards, piles, pyre and run, each played from a card in the first battle.
/// </summary>
public class CardEffectTestsCards
{
	/// <summary>
	/// Reference to the Sharpen card upgrade, passed as paramCardUpgradeData by the upgrade tests.
	/// </summary>
	private const string Sharpen = "\"paramCardUpgradeData\":\"Sharpen\"";

	[Fact]
	public void DrawDrawsCards()
	{
		using BattleFixture battle = new BattleFixture();
		int hand = battle.Cards.GetNumCardsInHand();

		Assert.True(battle.PlayEffect(Effect("CardEffectDraw", "Room", "None", "\"paramInt\":2")));

		// The expected count is the old count plus 2, so the card that carries the effect leaves
		// no net change in hand size.
		Assert.Equal(hand + 2, battle.Cards.GetNumCardsInHand());
	}

	[Fact]
	public void DrawAdditionalNextTurnRaisesTheDrawCount()
	{
		using BattleFixture battle = new BattleFixture();

		Assert.True(battle.PlayEffect(Effect("CardEffectDrawAdditionalNextTurn", "Room", "None", "\"paramInt\":2")));

		// The modifier is read directly, so no turn has to pass for the extra draw to be checked.
		Assert.Equal(2, battle.Cards.GetDrawCountModifier());
	}

	[Fact]
	public void ModifyCardCostRaisesTheCostOfCardsInHand()
	{
		using BattleFixture battle = new BattleFixture();
		// A do-nothing spell gives the cost change a card to act on. The assert of 2 after a raise
		// of 2 means it starts at cost 0.
		CardState other = battle.AddToHand("Spell", Effect("CardEffectNULL", "Room", "None"));

		// targetCardType limits the raise to spells, so the new card qualifies.
		Assert.True(battle.PlayEffect(Effect("CardEffectModifyCardCost", "Room", "None", "\"targetCardType\":\"Spell\",\"paramInt\":2")));

		Assert.Equal(2, other.GetCost(battle.Cards.GetCardStatistics()));
	}

	[Fact]
	public void AddTempCardUpgradeToCardsInHandUpgradesTheHand()
	{
		using BattleFixture battle = new BattleFixture();
		CardState other = battle.AddToHand("Spell", Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":1"));

		Assert.True(battle.PlayEffect(Effect("CardEffectAddTempCardUpgradeToCardsInHand", "Room", "None", Sharpen)));

		Assert.Single(other.GetTemporaryCardStateModifiers().GetCardUpgrades());
	}

	[Fact]
	public void AddTempCardUpgradeToSpellsInDeckUpgradesEverySpell()
	{
		using BattleFixture battle = new BattleFixture();
		CardState other = battle.AddToHand("Spell", Effect("CardEffectDamage", "FrontInRoom", "Heroes", "\"paramInt\":1"));

		Assert.True(battle.PlayEffect(Effect("CardEffectAddTempCardUpgradeToSpellsInDeck", "Room", "None", Sharpen)));

		// A spell in hand counts as being in the deck for this effect.
		Assert.Single(other.GetTemporaryCardStateModifiers().GetCardUpgrades());
	}

	[Fact]
	public void AddTempCardUpgradeToNextDrawnCardUpgradesTheNextCardDrawn()
	{
		using BattleFixture battle = new BattleFixture();
		// The card lists the upgrade before the draw, so the Draw 1 that follows pulls the card
		// that takes the queued upgrade.
		CardState card = battle.AddToHand("Spell", Effect("CardEffectAddTempCardUpgradeToNextDrawnCard", "Room", "None", Sharpen), Effect("CardEffectDraw", "Room", "None", "\"paramInt\":1"));

		Assert.True(battle.Play(card));

		Assert.Single(battle.Cards.GetLastDrawnCard().GetTemporaryCardStateModifiers().GetCardUpgrades());
	}

	[Fact]
	public void AddUpgradedCopyPutsACopyInHand()
	{
		using BattleFixture battle = new BattleFixture();
		// The id card-torch lets the copy be found by data ID after the play.
		CardState card = battle.AddToHandJson("{\"id\":\"card-torch\",\"cost\":0,\"cardType\":\"Spell\",\"targetsRoom\":true,\"effects\":[" + Effect("CardEffectAddUpgradedCopy", "Room", "None", "\"paramInt\":3," + Sharpen) + "]}");
		int hand = battle.Cards.GetNumCardsInHand();

		Assert.True(battle.Play(card));

		// The hand size is unchanged: the played card leaves and its copy comes in.
		Assert.Equal(hand, battle.Cards.GetNumCardsInHand());
		Assert.Contains(battle.Cards.GetHand(), copy => copy.GetCardDataID() == "card-torch" && copy.GetTemporaryCardStateModifiers().GetCardUpgrades().Count == 1);
	}

	[Fact]
	public void HealTrainHealsThePyre()
	{
		using BattleFixture battle = new BattleFixture();
		// The tower is lowered first so the heal isn't capped: 50 - 10 + 4 = 44.
		battle.Managers.GetPlayerManager().AdjustTowerHP(-10);

		Assert.True(battle.PlayEffect(Effect("CardEffectHealTrain", "Pyre", "Monsters", "\"paramInt\":4"), 3));

		Assert.Equal(50 - 10 + 4, battle.Managers.GetSaveManager().GetTowerHP());
	}

	[Fact]
	public void AdjustDragonsHoardAddsToTheHoard()
	{
		using BattleFixture battle = new BattleFixture();

		Assert.True(battle.PlayEffect(Effect("CardEffectAdjustDragonsHoard", "Room", "None", "\"paramInt\":3")));

		Assert.Equal(3, battle.Managers.GetSaveManager().GetDragonsHoard());
	}

	[Fact]
	public void ModifyInkVariableChangesTheStory()
	{
		using BattleFixture battle = new BattleFixture();
		StoryManager story = battle.Managers.GetSaveManager().StoryManager;
		// The value is read before the play, so the test works whatever the story's starting value
		// is.
		int offerings = story.InkWriter.GetVariable<int>("offerings");

		Assert.True(battle.PlayEffect(Effect("CardEffectModifyInkVariable", "Room", "None", "\"paramStr\":\"offerings\",\"paramInt\":2")));

		Assert.Equal(offerings + 2, story.InkWriter.GetVariable<int>("offerings"));
	}

	[Fact]
	public void SetMoonPhaseSetsThePhase()
	{
		using BattleFixture battle = new BattleFixture();

		Assert.True(battle.PlayEffect(Effect("CardEffectSetMoonPhase", "Room", "None", "\"paramInt\":2")));

		Assert.Equal(PlayerManager.MoonPhase.Full, battle.Managers.GetPlayerManager().CurrentMoonPhase);
	}

	[Fact]
	public void AdvanceMoonPhaseTurnsThePhase()
	{
		using BattleFixture battle = new BattleFixture();
		// The phase is set first, so the advance starts from a known phase. The assert expects one
		// step to reach Full.
		battle.PlayEffect(Effect("CardEffectSetMoonPhase", "Room", "None", "\"paramInt\":1"));

		Assert.True(battle.PlayEffect(Effect("CardEffectAdvanceMoonPhase", "Room", "None", "\"paramInt\":1")));

		Assert.Equal(PlayerManager.MoonPhase.Full, battle.Managers.GetPlayerManager().CurrentMoonPhase);
	}

	[Fact]
	public void AdjustRoomMaxCorruptionRaisesTheRoomsMax()
	{
		using BattleFixture battle = new BattleFixture();
		RoomState room = battle.Managers.GetRoomManager().GetRoom(1);
		int max = room.GetMaxCorruption();

		Assert.True(battle.PlayEffect(Effect("CardEffectAdjustRoomMaxCorruption", "Room", "None", "\"paramInt\":2"), 1));

		// The effect is played with room index 1, the same room whose max was read before the
		// play.
		Assert.Equal(max + 2, room.GetMaxCorruption());
	}

	[Fact]
	public void RoomAttachmentsUpgradeTheRoomsUnitsAndComeOff()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster();

		Assert.True(battle.PlayEffect(Effect("CardEffectAttachTrainRoomAttachment", "Room", "None", Sharpen)));
		Assert.Equal(5 + 2, footman.GetAttackDamage());

		Assert.True(battle.PlayEffect(Effect("CardEffectRemoveTrainRoomAttachment", "Room", "None")));
		// Room 0 is checked because that is where the effect landed and where the footman stands.
		// After removal it has no attachments.
		Assert.Empty(battle.Managers.GetRoomManager().GetRoom(0).GetTrainRoomAttachments());
	}
}
