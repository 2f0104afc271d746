/*
 * Holds the authored rules for when a story event may be offered and checks each on request:
 * classes unlocked in the metagame, covenant level and distance as inclusive ranges, and active
 * mutators matched by id. It also exposes the knot to play, its follow-ups, the events it excludes
 * and its DLC, and as an addressable asset owner keys itself by asset name and lists the assets to
 * load.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A story event that can appear on the map, with the rules for when it may: runs played, clans
/// unlocked, covenant level, distance, mutators, and events it cannot appear alongside.
/// </summary>
[CreateAssetMenu(fileName = "StoryEventData", menuName = "Hades/StoryEventData", order = 2107)]
public sealed class StoryEventData : GameData, IAddressableAssetOwner
{
	[SerializeField]
	private int numRunsCompletedToSee;

	[SerializeField]
	private int minClassesUnlocked;

	[SerializeField]
	private int minCovenantLevel;

	[SerializeField]
	[Tooltip("A negative maximum has no upper bound.")]
	private int maxCovenantLevel = -1;

	[SerializeField]
	private int minDistance;

	[SerializeField]
	[Tooltip("A negative maximum has no upper bound.")]
	private int maxDistance = -1;

	[SerializeField]
	private List<MutatorData> requiredMutators = new List<MutatorData>();

	[SerializeField]
	private List<MutatorData> excludedMutators = new List<MutatorData>();

	[SerializeField]
	private List<StoryEventData> excludingStoryEventData = new List<StoryEventData>();

	[SerializeField]
	private List<FollowupEventData> followupEvents = new List<FollowupEventData>();

	[SerializeField]
	private DLC dlc;

	[SerializeField]
	[Tooltip("The knot of the game's story that the event plays.")]
	private string knotName;

	[SerializeField]
	[Tooltip("What the event shows, loaded while it is on screen.")]
	private List<AssetReference> eventAssets = new List<AssetReference>();

	public int NumRunsCompletedToSee => numRunsCompletedToSee;

	public List<StoryEventData> ExcludingStoryEventData => excludingStoryEventData;

	public List<FollowupEventData> FollowupEvents => followupEvents;

	public DLC DLC => dlc;

	public string KnotName => knotName;

	public string GetAssetKey()
	{
		// The key is the asset's name, so renaming the asset changes the key.
		return name;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		// Appends to the caller's list without clearing it.
		addressableAssets.AddRange(eventAssets);
	}

	public bool NumClassesUnlockedValid(SaveManager saveManager)
	{
		// A minimum of zero or less passes at once, without reading the balance data.
		if (minClassesUnlocked <= 0)
		{
			return true;
		}
		int unlocked = 0;
		foreach (ClassData classData in saveManager.GetBalanceData().GetClassDatas())
		{
			if (saveManager.IsClassUnlockedInMetagame(classData))
			{
				unlocked++;
			}
		}
		return unlocked >= minClassesUnlocked;
	}

	public bool CovenantLevelValid(SaveManager saveManager)
	{
		int level = saveManager.GetAscensionLevel();
		// Example: with minimum 2 and maximum -1, level 10 passes; with maximum 5 it fails, and
		// level 1 fails either way.
		return level >= minCovenantLevel && (maxCovenantLevel < 0 || level <= maxCovenantLevel);
	}

	public bool IsDistanceValid(int distance)
	{
		return distance >= minDistance && (maxDistance < 0 || distance <= maxDistance);
	}

	/// <summary>
	/// Every required mutator must be active and no excluded one.
	/// </summary>
	public bool IsValidGivenMutators(List<MutatorState> mutators)
	{
		foreach (MutatorData required in requiredMutators)
		{
			if (!HasMutator(mutators, required))
			{
				return false;
			}
		}
		foreach (MutatorData excluded in excludedMutators)
		{
			if (HasMutator(mutators, excluded))
			{
				return false;
			}
		}
		return true;
	}

	private static bool HasMutator(List<MutatorState> mutators, MutatorData mutatorData)
	{
		// A null list or entry counts as absent, so a null required entry fails the event while a
		// null excluded entry is ignored.
		if (mutators == null || mutatorData == null)
		{
			return false;
		}
		foreach (MutatorState mutator in mutators)
		{
			// Compared by id, not by reference, so any mutator state whose relic data id equals
			// the data's id counts.
			if (mutator.GetRelicDataID() == mutatorData.GetID())
			{
				return true;
			}
		}
		return false;
	}
}
