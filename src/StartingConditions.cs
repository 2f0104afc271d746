/*
 * Holds the setup a run begins with; setters fill it in and the IReadonly view reads it. Clan
 * levels and unlocks come from the UnlockInfo snapshot stored here, not from live progress.
 * Assigning the struct copies its fields but shares its lists, so Copy gives every list, including
 * those inside UnlockInfo, a new instance. Lists left unset stay null in storage, and the
 * accessors create or substitute empty ones. ToString builds a one-line text summary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LansaLix;
using UnityEngine;

/// <summary>
/// The choices a run starts from: clans, champions, covenant, pyre heart, mutators, DLCs and the
/// seed. A struct, so a copy never changes the save it came from; Copy also copies the lists.
/// </summary>
[Serializable]
public struct StartingConditions : StartingConditions.IReadonly
{
	/// <summary>
	/// A view without setters; Covenants and Mutators are not part of it.
	/// </summary>
	public interface IReadonly
	{
		string ClassId { get; }
		string SubclassId { get; }
		int MainChampionIndex { get; }
		int SubChampionIndex { get; }
		int ClassLevel { get; }
		int SubclassLevel { get; }
		int AscensionLevel { get; }
		int Seed { get; }
		string SpChallengeId { get; }
		string PyreCharacterId { get; }
		bool IsFtueRun { get; }
		bool IsRandomPyreHeart { get; }
		IReadOnlyList<DLC> GetEnabledDlcs();
		int GetClassLevel(string classId);
		bool IsClassUnlocked(string classId);
		bool IsTrueFinalBossUnlocked();
	}

	/// <summary>
	/// The player's progress when the run starts: each clan's level, the clans unlocked and whether
	/// the true final boss may be faced.
	/// </summary>
	[Serializable]
	public struct UnlockInfo
	{
		/// <summary>
		/// Parallel to classLevels: the level for classIds[i] is classLevels[i], and GetClassLevel
		/// pairs the two by index.
		/// </summary>
		public List<string> classIds;
		public List<int> classLevels;
		/// <summary>
		/// IsClassUnlocked answers by membership in this list; a null list means no clan is
		/// unlocked.
		/// </summary>
		public List<string> unlockedClassIds;
		public bool trueFinalBossUnlocked;
	}

	[SerializeField] private string version;
	[SerializeField] private int seed;
	[SerializeField] private string classId;
	[SerializeField] private int mainChampionIndex;
	/// <summary>
	/// Set according to whether SetMainClass received a random ID; the ID itself is not kept.
	/// </summary>
	[SerializeField] private bool isRandomClass;
	[SerializeField] private string subclassId;
	[SerializeField] private int subChampionIndex;
	[SerializeField] private bool isRandomSubclass;
	[SerializeField] private int ascensionLevel;
	[SerializeField] private string spChallengeId;
	[SerializeField] private string pyreCharacterId;
	[SerializeField] private bool isRandomPyreHeart;
	/// <summary>
	/// When this is non-empty, it takes precedence over pyreCharacterId in PyreCharacterId.
	/// </summary>
	[SerializeField] private string pyreOverrideCharacterId;
	[SerializeField] private bool isFtueRun;
	[SerializeField] private UnlockInfo unlockInfo;
	/// <summary>
	/// These three lists can be null after a default construction; Covenants, Mutators and
	/// GetEnabledDlcs return empty lists instead of null.
	/// </summary>
	[SerializeField] private List<string> covenants;
	[SerializeField] private List<string> mutators;
	[SerializeField] private List<DLC> enabledDlcs;

	public string ClassId => classId;
	public string SubclassId => subclassId;
	public int MainChampionIndex => mainChampionIndex;
	public int SubChampionIndex => subChampionIndex;
	/// <summary>
	/// Looked up in the unlock snapshot each time, with the fallback that GetClassLevel applies.
	/// </summary>
	public int ClassLevel => GetClassLevel(classId);
	public int SubclassLevel => GetClassLevel(subclassId);
	public int AscensionLevel => ascensionLevel;
	public int Seed => seed;
	public string SpChallengeId => spChallengeId;

	/// <summary>
	/// An override (set by a relic or event) takes the place of the chosen pyre heart.
	/// </summary>
	public string PyreCharacterId => string.IsNullOrEmpty(pyreOverrideCharacterId) ? pyreCharacterId : pyreOverrideCharacterId;
	public bool IsFtueRun => isFtueRun;
	public bool IsRandomPyreHeart => isRandomPyreHeart;

	public List<string> Covenants
	{
		get
		{
			// Creates the list on first read so that callers can add to it. The new list is stored
			// only in this struct value, so a copy taken earlier still holds null.
			covenants ??= new List<string>();
			return covenants;
		}
	}

	public List<string> Mutators
	{
		get
		{
			mutators ??= new List<string>();
			return mutators;
		}
	}

	public StartingConditions Copy()
	{
		// Struct assignment copies each field, but the lists are still shared references. The
		// lines below replace them so that changes to the copy's lists do not reach this value; a
		// null list stays null.
		StartingConditions copy = this;
		copy.covenants = covenants == null ? null : new List<string>(covenants);
		copy.mutators = mutators == null ? null : new List<string>(mutators);
		copy.enabledDlcs = enabledDlcs == null ? null : new List<DLC>(enabledDlcs);
		// UnlockInfo is itself copied by value, but its lists would still be shared without these
		// lines.
		copy.unlockInfo.classIds = unlockInfo.classIds == null ? null : new List<string>(unlockInfo.classIds);
		copy.unlockInfo.classLevels = unlockInfo.classLevels == null ? null : new List<int>(unlockInfo.classLevels);
		copy.unlockInfo.unlockedClassIds = unlockInfo.unlockedClassIds == null ? null : new List<string>(unlockInfo.unlockedClassIds);
		return copy;
	}

	public void SetVersion(string setVersion)
	{
		version = setVersion;
	}

	public void SetSeed(int setSeed)
	{
		seed = setSeed;
	}

	/// <summary>
	/// A non-empty randomId marks the clan as picked at random.
	/// </summary>
	public void SetMainClass(string setClassId, int championIndex, string randomId = "")
	{
		classId = setClassId;
		mainChampionIndex = championIndex;
		// Any non-empty randomId marks the clan as random.
		isRandomClass = !string.IsNullOrEmpty(randomId);
	}

	public void SetSubClass(string setSubclassId, int championIndex, string randomId = "")
	{
		subclassId = setSubclassId;
		subChampionIndex = championIndex;
		isRandomSubclass = !string.IsNullOrEmpty(randomId);
	}

	public void SetClassLevelsAndUnlocks(UnlockInfo setUnlockInfo)
	{
		unlockInfo = setUnlockInfo;
	}

	/// <summary>
	/// A clan with no recorded level is at the starting level.
	/// </summary>
	public int GetClassLevel(string levelClassId)
	{
		// If either list is null, the fallback is used. Example: with classIds ["a","b"] and
		// classLevels [3], looking up "b" gives index 1, which is out of range, so the result is
		// INITIAL_CLASS_LEVEL; an unknown ID gives index -1 and the same result.
		if (unlockInfo.classIds != null && unlockInfo.classLevels != null)
		{
			int index = unlockInfo.classIds.IndexOf(levelClassId);
			if (index >= 0 && index < unlockInfo.classLevels.Count)
			{
				return unlockInfo.classLevels[index];
			}
		}
		return MetagameSaveData.INITIAL_CLASS_LEVEL;
	}

	public bool IsClassUnlocked(string unlockedClassId)
	{
		return unlockInfo.unlockedClassIds != null && unlockInfo.unlockedClassIds.Contains(unlockedClassId);
	}

	public bool IsTrueFinalBossUnlocked()
	{
		return unlockInfo.trueFinalBossUnlocked;
	}

	public void SetAscensionLevel(int setAscensionLevel)
	{
		ascensionLevel = setAscensionLevel;
	}

	public void SetSpChallengeId(string setSpChallengeId)
	{
		spChallengeId = setSpChallengeId;
	}

	public void SetPyreCharacterId(string setPyreCharacterId, string randomId = "")
	{
		pyreCharacterId = setPyreCharacterId;
		// Follows the same random-ID rule as SetMainClass.
		isRandomPyreHeart = !string.IsNullOrEmpty(randomId);
	}

	public void SetPyreOverrideCharacterId(string setPyreOverrideCharacterId)
	{
		pyreOverrideCharacterId = setPyreOverrideCharacterId;
	}

	public void SetIsFtueRun(bool setIsFtueRun)
	{
		isFtueRun = setIsFtueRun;
	}

	public void SetEnabledDlcs(IEnumerable<DLC> dlcs)
	{
		// Copies the sequence, so later changes to the source do not affect it; a null argument
		// makes the List constructor throw.
		enabledDlcs = new List<DLC>(dlcs);
	}

	public IReadOnlyList<DLC> GetEnabledDlcs()
	{
		// Returns an empty array when nothing is set, so callers never receive null.
		return (IReadOnlyList<DLC>)enabledDlcs ?? Array.Empty<DLC>();
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder("StartingConditions:");
		sb.Append(" version ").Append(version);
		sb.Append(", seed ").Append(seed);
		// The level shown comes from GetClassLevel, so an unrecorded clan is shown at the initial
		// level.
		sb.Append(", class ").Append(classId).Append(" (champion ").Append(mainChampionIndex).Append(", level ").Append(ClassLevel).Append(')');
		sb.Append(", subclass ").Append(subclassId).Append(" (champion ").Append(subChampionIndex).Append(", level ").Append(SubclassLevel).Append(')');
		sb.Append(", covenant ").Append(ascensionLevel);
		sb.Append(", pyre heart ").Append(PyreCharacterId);
		// The challenge is included only when one is set.
		if (!string.IsNullOrEmpty(spChallengeId))
		{
			sb.Append(", challenge ").Append(spChallengeId);
		}
		// Reading Mutators and Covenants creates empty lists if they were null, so calling
		// ToString can change those fields.
		sb.Append(", mutators [").Append(string.Join(", ", Mutators)).Append(']');
		sb.Append(", covenants [").Append(string.Join(", ", Covenants)).Append(']');
		sb.Append(", dlcs [").Append(string.Join(", ", GetEnabledDlcs())).Append(']');
		if (isFtueRun)
		{
			sb.Append(", ftue");
		}
		return sb.ToString();
	}
}
