/*
 * Tests effects that depend on what is already in a room, and one that copies a card played the
 * turn before. SpawnOrArmor is played into room 1 twice: once empty, where the sapper appears with
 * the armor, and once holding a footman, which gets the armor instead. RelicTestKit.EndTurn moves
 * play into the next turn before the copy effect.
 */
using System.Linq;
using Xunit;
using static BattleFixture;

/// <summary>
/// Card effects that spawn or strengthen by the room, or copy what was played the turn before, each
/// played from a card in the first battle.
/// </summary>
public class CardEffectTestsMore
{
	private static string SpawnOrArmor(string character)
	{
		// Builds the spawn-or-strengthen effect for the given character, always with 2 armor
		// stacks.
		return Effect("CardEffectSpawnMonsterOrAddStatusEffect", "Room", "Monsters", "\"paramCharacterData\":\"" + character + "\",\"paramStatusEffects\":[{\"statusId\":\"armor\",\"count\":2}]");
	}

	[Fact]
	public void SpawnMonsterOrAddStatusEffectSpawnsIntoAnEmptyRoom()
	{
		using BattleFixture battle = new BattleFixture();

		Assert.True(battle.PlayEffect(SpawnOrArmor("Character_Sapper"), 1));

		CharacterState sapper = Assert.Single(battle.Units(Team.Type.Monsters, 1));
		Assert.Equal(2, sapper.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void SpawnMonsterOrAddStatusEffectStrengthensAUnitAlreadyThere()
	{
		using BattleFixture battle = new BattleFixture();
		CharacterState footman = battle.Monster(1);

		Assert.True(battle.PlayEffect(SpawnOrArmor("Character_Sapper"), 1));

		// The room still holds only the footman: no sapper was spawned next to it.
		Assert.Equal(new[] { footman }, battle.Units(Team.Type.Monsters, 1));
		Assert.Equal(2, footman.GetStatusEffectStacks("armor"));
	}

	[Fact]
	public void CreateCopyOfCardPlayedLastTurnCopiesItIntoHand()
	{
		using BattleFixture battle = new BattleFixture();
		CardState insight = battle.Cards.AddCard(battle.Managers.GetAllGameData().FindCardData("card-insight"), CardPile.HandPile);
		battle.Play(insight);
		// The turn ends after Insight is played, so it counts as played last turn.
		RelicTestKit.EndTurn(battle);
		int copies = battle.Cards.GetHand().Count(card => card.GetCardDataID() == "card-insight");

		// An empty paramCardFilter places no limit on which card is copied.
		Assert.True(battle.PlayEffect(Effect("CardEffectCreateCopyOfCardPlayedLastTurn", "Room", "None", "\"paramCardFilter\":{}")));

		Assert.Equal(copies + 1, battle.Cards.GetHand().Count(card => card.GetCardDataID() == "card-insight"));
	}
}
