using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The waves of a battle in order, whether they start over when they run out, and for a true
/// final boss battle the bosses fought one after another.
/// </summary>
public sealed class SpawnPatternData : GameData
{
	public enum BossType
	{
		Default,
		TrueFinalBoss
	}

	/// <summary>
	/// One stage of the true final boss; its first character is the one that spawns.
	/// </summary>
	[Serializable]
	public sealed class TrueFinalBoss
	{
		public List<CharacterData> characters = new List<CharacterData>();
	}

	[SerializeField]
	private BossType bossType;

	[SerializeField]
	private bool isLoopingScenario;

	[SerializeField]
	private List<SpawnGroupData> spawnGroups = new List<SpawnGroupData>();

	[SerializeField]
	private List<TrueFinalBoss> trueFinalBosses = new List<TrueFinalBoss>();

	public BossType GetBossType()
	{
		return bossType;
	}

	public bool GetIsLoopingScenario()
	{
		return isLoopingScenario;
	}

	/// <summary>
	/// The number of waves; excludeBossGroups leaves out the waves that bring the boss.
	/// </summary>
	public int GetNumGroups(bool excludeBossGroups)
	{
		if (!excludeBossGroups)
		{
			return spawnGroups.Count;
		}
		int count = 0;
		foreach (SpawnGroupData group in spawnGroups)
		{
			if (!group.HasBossCharacter())
			{
				count++;
			}
		}
		return count;
	}

	public SpawnGroupData GetSpawnGroup(int index)
	{
		if (index < 0 || index >= spawnGroups.Count)
		{
			return null;
		}
		return spawnGroups[index];
	}

	public List<TrueFinalBoss> GetTrueFinalBosses()
	{
		return trueFinalBosses;
	}

	public void CollectReferencedCharacters(ICollection<CharacterData> characters)
	{
		foreach (SpawnGroupData group in spawnGroups)
		{
			group.CollectReferencedCharacters(characters);
		}
		foreach (TrueFinalBoss trueFinalBoss in trueFinalBosses)
		{
			foreach (CharacterData character in trueFinalBoss.characters)
			{
				if (character != null)
				{
					characters.Add(character);
				}
			}
		}
	}
}
