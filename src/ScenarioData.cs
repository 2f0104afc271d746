/*
 * Holds one battle's authored data as a Unity asset, read through getters that mostly return the
 * serialized values as they are. The battle name and description are localized from their keys
 * when asked for. The boss lookups guard an empty list: one clamps the index, the other draws on
 * the boss generation random stream. CollectReferencedCharacters gathers every character the
 * battle can field into a set the caller supplies, skipping empty slots.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A battle: its waves, the bosses it can be fought against, the relics the enemy brings, and
/// how it is presented.
/// </summary>
[CreateAssetMenu(fileName = "ScenarioData", menuName = "Hades/Scenario", order = 2301)]
public sealed class ScenarioData : GameData
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string battleNameKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string battleDescriptionKey;

	[SerializeField]
	private ScenarioDifficulty difficulty;

	[SerializeField]
	private SpawnPatternData spawnPattern;

	[SerializeField]
	[Tooltip("The bosses this battle can be fought against; one is picked for each run.")]
	private List<CharacterData> bosses = new List<CharacterData>();

	/// <summary>
	/// HasOuterTrainBoss checks only this field, so a battle with just the harder variant authored
	/// reports no outer train boss.
	/// </summary>
	[SerializeField]
	private CharacterData outerTrainBoss;

	[SerializeField]
	private CharacterData harderOuterTrainBoss;

	[SerializeField]
	private List<CharacterData> displayedEnemies = new List<CharacterData>();

	[SerializeField]
	private List<Vector2> displayedEnemyOffsets = new List<Vector2>();

	/// <summary>
	/// Starts as an empty array, so an asset with no enemy relics authored hands callers an empty
	/// array.
	/// </summary>
	[SerializeField]
	private RelicData[] enemyRelicData = new RelicData[0];

	[SerializeField]
	private RelicData titanTrialSin;

	[SerializeField]
	private TrialDataList trialDataList;

	[SerializeField]
	private List<CardData> ftueCardDrawData = new List<CardData>();

	[SerializeField]
	private BackgroundData backgroundData;

	[SerializeField]
	private string battleTrackNameData;

	[SerializeField]
	private string bossSpawnSFXCue;

	[SerializeField]
	private Sprite bossIcon;

	public string GetBattleName()
	{
		return battleNameKey.Localize();
	}

	public string GetBattleDescription()
	{
		return battleDescriptionKey.Localize();
	}

	public ScenarioDifficulty GetDifficulty()
	{
		return difficulty;
	}

	public SpawnPatternData GetSpawnPattern()
	{
		return spawnPattern;
	}

	/// <summary>
	/// An index past either end is clamped: with three bosses, index 5 gives bosses[2] and index -1
	/// gives bosses[0]. An empty list gives null.
	/// </summary>
	public CharacterData GetBossAtIndex(int index)
	{
		if (bosses.Count == 0)
		{
			return null;
		}
		return bosses[Mathf.Clamp(index, 0, bosses.Count - 1)];
	}

	/// <summary>
	/// Draws on the BossGeneration random stream; an empty list returns null before any draw is
	/// made.
	/// </summary>
	public CharacterData GenerateRandomBoss()
	{
		if (bosses.Count == 0)
		{
			return null;
		}
		return bosses[RandomManager.Range(0, bosses.Count, RngId.BossGeneration)];
	}

	public bool HasOuterTrainBoss()
	{
		return outerTrainBoss != null;
	}

	/// <summary>
	/// The harder variant when asked for and authored, otherwise the normal one.
	/// </summary>
	public CharacterData GetOuterTrainBoss(bool harder)
	{
		return harder && harderOuterTrainBoss != null ? harderOuterTrainBoss : outerTrainBoss;
	}

	public List<CharacterData> GetDisplayedEnemies(SaveManager saveManager)
	{
		return displayedEnemies;
	}

	public List<Vector2> GetDisplayedEnemyOffsets()
	{
		return displayedEnemyOffsets;
	}

	public RelicData[] GetEnemyRelicData()
	{
		return enemyRelicData;
	}

	public RelicData GetTitanTrialSin()
	{
		return titanTrialSin;
	}

	public TrialDataList GetTrialDataList()
	{
		return trialDataList;
	}

	public List<CardData> GetFtueCardDrawData()
	{
		return ftueCardDrawData;
	}

	public BackgroundData GetBackgroundData()
	{
		return backgroundData;
	}

	public string GetBattleTrackNameData()
	{
		return battleTrackNameData;
	}

	public string GetBossSpawnSFXCue()
	{
		return bossSpawnSFXCue;
	}

	public Sprite GetBossIcon()
	{
		return bossIcon;
	}

	/// <summary>
	/// Adds the characters this battle can put on the train: its waves, bosses and displayed
	/// enemies.
	/// </summary>
	public void CollectReferencedCharacters(HashSet<CharacterData> characters)
	{
		// A battle with no spawn pattern adds only its bosses and displayed enemies.
		spawnPattern?.CollectReferencedCharacters(characters);
		foreach (CharacterData boss in bosses)
		{
			AddCharacter(characters, boss);
		}
		// Both outer train bosses are added, even though GetOuterTrainBoss hands out only one of
		// them.
		AddCharacter(characters, outerTrainBoss);
		AddCharacter(characters, harderOuterTrainBoss);
		foreach (CharacterData enemy in displayedEnemies)
		{
			AddCharacter(characters, enemy);
		}
	}

	/// <summary>
	/// Empty slots in the authored lists are skipped. The set drops duplicates, so a boss listed
	/// twice is added once.
	/// </summary>
	private static void AddCharacter(HashSet<CharacterData> characters, CharacterData character)
	{
		if (character != null)
		{
			characters.Add(character);
		}
	}
}
