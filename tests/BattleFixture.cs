using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A game in the first battle of a Class run, at the player's turn, reached as the player does (RunFlow).
/// Cards made from JSON in the data/assets format go into the hand through the game's own code and are
/// played as the hand plays them.
/// </summary>
public sealed class BattleFixture : System.IDisposable
{
	public TestGame Game { get; } = new TestGame();

	public AllGameManagers Managers => Game.Managers;

	public CardManager Cards => Managers.GetCardManager();

	/// <summary>
	/// The run starts as the player starts it, or, with mutators given, as the run dialog starts it
	/// with them: relics in play from the start of the run on.
	/// </summary>
	public BattleFixture(params MutatorData[] mutators)
	{
		// A player who has played before: the tutorial's messages, which would come up at moments of their
		// own in the battle and hold its effects back, have been read.
		foreach (OneTimeMessage message in System.Enum.GetValues(typeof(OneTimeMessage)))
		{
			Managers.GetSaveManager().MarkOneTimeMessageComplete(message);
		}
		if (mutators.Length > 0)
		{
			RelicTestKit.StartRun(Game, mutators);
		}
		else
		{
			Game.StartRun();
		}
		Game.EnterBattle();
		Settle();
	}

	/// <summary>
	/// A 0-cost card (data/assets format) of the given type whose effects are the JSON objects given,
	/// put into the hand as a card reward adds it.
	/// </summary>
	public CardState AddToHand(string cardType, params string[] effects)
	{
		return AddToHandJson("{\"cost\":0,\"cardType\":\"" + cardType + "\",\"targetsRoom\":true,\"effects\":[" + string.Join(",", effects) + "]}");
	}

	public CardState AddToHandJson(string cardJson)
	{
		CardData cardData = ScriptableObject.CreateInstance<CardData>();
		cardData.name = "TestCard";
		JsonUtility.FromJsonOverwrite(cardJson, cardData);
		return Cards.AddCard(cardData, CardPile.HandPile);
	}

	/// <summary>
	/// Plays the card from the hand in the given room as the hand does, then lets the frames run.
	/// </summary>
	public bool Play(CardState card, int room = 0, SpawnPoint dropLocation = null)
	{
		Managers.GetRoomManager().SetSelectedRoom(room);
		CommonSelectionBehavior.SelectionError error = CommonSelectionBehavior.SelectionError.None;
		bool played = Cards.PlayCard(Cards.GetCardIndexInHand(card), dropLocation, ref error);
		Settle();
		return played;
	}

	/// <summary>
	/// Lets the frames run, reading away the messages that come up as the player does.
	/// </summary>
	public void Settle()
	{
		Game.Do("wait 120");
		Game.DismissMessages();
	}

	/// <summary>
	/// Plays a card with the one effect given and tells whether it was played.
	/// </summary>
	public bool PlayEffect(string effect, int room = 0, string cardType = "Spell")
	{
		return Play(AddToHand(cardType, effect), room);
	}

	/// <summary>
	/// An enemy unit of the given character, brought into the room by a card that spawns it.
	/// </summary>
	public CharacterState Hero(int room = 0, string character = "Character_Raider")
	{
		PlayEffect("{\"effectStateName\":\"CardEffectSpawnHero\",\"targetTeamType\":\"Heroes\",\"paramCharacterData\":\"" + character + "\"}", room);
		return Units(Team.Type.Heroes, room)[^1];
	}

	/// <summary>
	/// A unit of the player's, played from a unit card of the given character.
	/// </summary>
	public CharacterState Monster(int room = 0, string character = "Character_Footman")
	{
		PlayEffect("{\"effectStateName\":\"CardEffectSpawnMonster\",\"targetTeamType\":\"Monsters\",\"paramCharacterData\":\"" + character + "\"}", room, "Monster");
		return Units(Team.Type.Monsters, room)[^1];
	}

	/// <summary>
	/// An effect (data/assets format) with the given target mode, team and further fields.
	/// </summary>
	public static string Effect(string name, string targetMode, string team, string fields = "")
	{
		return "{\"effectStateName\":\"" + name + "\",\"targetMode\":\"" + targetMode + "\",\"targetTeamType\":\"" + team + "\"" + (fields.Length > 0 ? "," + fields : "") + "}";
	}

	public List<CharacterState> Units(Team.Type team, int room = 0)
	{
		List<CharacterState> units = new List<CharacterState>();
		Managers.GetRoomManager().GetRoom(room).AddCharactersToList(units, team);
		return units;
	}

	public void Dispose()
	{
		Game.Dispose();
	}
}
