using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

/// <summary>
/// Feeding in a room: units with an OnFeed trigger eat the morsels (food units) of their team,
/// front to back. A morsel with more than one "eatmany" stack loses a stack instead of dying.
/// </summary>
public static class CombatFeederRules
{
	private const string EatManyStatusId = "eatmany";

	private static bool IsFoodUnit(CharacterState character)
	{
		return character != null && !character.IsDead && SubtypeManager.MorselSubtype != null && character.GetHasSubtype(SubtypeManager.MorselSubtype);
	}

	private static bool IsFeederUnit(CharacterState character)
	{
		return character != null && !character.IsDead && !IsFoodUnit(character) && character.HasEffectTrigger(CharacterTriggerData.Trigger.OnFeed);
	}

	public static bool GetAnyFoodUnits(List<CharacterState> characters)
	{
		return characters.Exists(IsFoodUnit);
	}

	public static bool GetAnyFeederUnits(List<CharacterState> characters)
	{
		return characters.Exists(IsFeederUnit);
	}

	/// <summary>
	/// Each feeder eats up to feedCount morsels from foodUnits, fires OnEaten on the morsel and
	/// OnFeed on itself, and the morsels that die are removed.
	/// </summary>
	public static IEnumerator RunFoodRules(SaveManager saveManager, CombatManager combatManager, StatusEffectManager statusEffectManager, List<CharacterState> feederUnits, List<CharacterState> foodUnits, int feedCount, RelicState srcRelicState, Team.Type teamType = Team.Type.Monsters)
	{
		List<CharacterState> feeders = feederUnits.FindAll(character => IsFeederUnit(character) && character.GetTeamType() == teamType);
		List<CharacterState> food = foodUnits.FindAll(character => IsFoodUnit(character) && character.GetTeamType() == teamType);
		List<CharacterState> eatenToDeath = new List<CharacterState>();
		foreach (CharacterState feeder in feeders)
		{
			for (int i = 0; i < feedCount; i++)
			{
				CharacterState morsel = food.Find(character => !eatenToDeath.Contains(character));
				if (morsel == null)
				{
					break;
				}
				Log.Info(LogGroups.Gameplay, $"CombatFeederRules: {feeder} eats {morsel}");
				morsel.SetLastFeederCharacter(feeder);
				morsel.SetWillBeEaten();
				if (morsel.WillDieIfEaten)
				{
					morsel.SetWillDieFromEaten();
					eatenToDeath.Add(morsel);
				}
				else
				{
					morsel.RemoveStatusEffect(EatManyStatusId, 1);
				}
				combatManager.QueueTrigger(morsel, CharacterTriggerData.Trigger.OnEaten);
				combatManager.QueueTrigger(feeder, CharacterTriggerData.Trigger.OnFeed);
				yield return combatManager.RunTriggerQueue();
			}
		}
		foreach (CharacterState morsel in eatenToDeath)
		{
			if (!morsel.IsDestroyed)
			{
				yield return morsel.Sacrifice(null);
			}
		}
		if (eatenToDeath.Count > 0)
		{
			yield return combatManager.RemoveDeadCharacters();
		}
	}
}
