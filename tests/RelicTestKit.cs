using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Relics made for a test, in the format of data/assets (references by asset name, or inline), and the
/// ways the game gives them to a run: as mutators chosen when the run starts, or added as a reward is.
/// </summary>
public static class RelicTestKit
{
	/// <summary>
	/// A data asset of type T named name, its serialized fields read from json.
	/// </summary>
	public static T Make<T>(string name, string json) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		JsonUtility.FromJsonOverwrite(json, asset);
		return asset;
	}

	/// <summary>
	/// A relic of type T (a collectable relic, a mutator...) whose one effect has the given fields.
	/// </summary>
	public static T Relic<T>(string name, string effectJson) where T : RelicData
	{
		return Make<T>(name, "{\"id\":\"" + name + "\",\"nameKey\":\"" + name + "\",\"effects\":[" + effectJson + "]}");
	}

	/// <summary>
	/// Starts a Class run as the run dialog does, with the mutators chosen.
	/// </summary>
	public static void StartRun(TestGame game, params MutatorData[] mutators)
	{
		StartingConditions startingConditions = default;
		startingConditions.SetMainClass("class-hearthkin", 0);
		startingConditions.SetSubClass("class-stonebound", 0);
		AddMutators(game, ref startingConditions, mutators);
		game.Managers.GetGameStateManager().StartRun(RunType.Class, string.Empty, startingConditions, false);
		game.DismissMessages();
	}

	/// <summary>
	/// Makes the mutators known to the game's data, as shipped ones are, and chooses them for the run.
	/// </summary>
	public static void AddMutators(TestGame game, ref StartingConditions startingConditions, MutatorData[] mutators)
	{
		AllGameData allGameData = game.Managers.GetAllGameData();
		List<MutatorData> known = (List<MutatorData>)typeof(AllGameData).GetField("mutatorDatas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(allGameData);
		known.AddRange(mutators);
		startingConditions.Mutators.AddRange(mutators.Select(mutator => mutator.GetID()));
	}

	/// <summary>
	/// Ends the player's turn as the end turn button does (confirming it), and waits for the next one.
	/// </summary>
	public static void EndTurn(BattleFixture battle)
	{
		battle.Game.Do("click endTurnButton");
		if (battle.Game.IsOpen(ScreenName.Dialog))
		{
			battle.Game.Do("click button1");
		}
		for (int i = 0; i < 20 && !(battle.Managers.GetCombatManager().ShouldShowEndTurnButton() && !GameStateManager.IsFtueSequenceActive && !battle.Game.IsOpen(ScreenName.Dialog)); i++)
		{
			battle.Game.Do(battle.Game.IsOpen(ScreenName.Dialog) ? "press Clicked" : "wait 60");
		}
		battle.Settle();
	}

	public static int CountInDeck(TestGame game, string cardName)
	{
		return game.Managers.GetSaveManager().GetDeckState().Count(card => card.GetAssetName() == cardName);
	}
}
