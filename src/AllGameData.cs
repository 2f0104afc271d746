/*
 * Holds the game's content assets in serialized lists and answers lookups on them. Each Find
 * method searches one list by ID first and then by asset name, and returns null for an empty key
 * or no match. Grantable rewards are searched in the authored list and then in a runtime list,
 * which AddGeneratedGrantableReward fills and ClearGeneratedGrantableRewards empties. Covenants
 * are looked up by ascension level through their list order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every content asset of the game in one place; lookups take an asset's ID or its name.
/// Rewards generated during a run are added at runtime and are not part of the asset.
/// </summary>
[CreateAssetMenu(fileName = "AllGameData", menuName = "Hades/AllGameData", order = 2501)]
public sealed class AllGameData : GameData
{
	[SerializeField]
	private BalanceData balanceData;

	[SerializeField]
	private DialogueCollectionData dialogueCollectionData;

	[SerializeField]
	private List<CardData> cardDatas = new List<CardData>();

	[SerializeField]
	private List<CharacterData> characterDatas = new List<CharacterData>();

	[SerializeField]
	private List<SubtypeData> subtypeDatas = new List<SubtypeData>();

	[SerializeField]
	private List<CardUpgradeData> cardUpgradeDatas = new List<CardUpgradeData>();

	[SerializeField]
	private List<CollectableRelicData> collectableRelicDatas = new List<CollectableRelicData>();

	[SerializeField]
	[Tooltip("In ascension order: the covenant at index i unlocks at level i + 1.")]
	private List<CovenantData> covenantDatas = new List<CovenantData>();

	[SerializeField]
	private List<EnhancerData> enhancerDatas = new List<EnhancerData>();

	[SerializeField]
	private List<MutatorData> mutatorDatas = new List<MutatorData>();

	[SerializeField]
	private List<EndlessMutatorData> endlessMutatorDatas = new List<EndlessMutatorData>();

	[SerializeField]
	private List<MapNodeData> mapNodeDatas = new List<MapNodeData>();

	[SerializeField]
	private List<DialogueData> dialogueDatas = new List<DialogueData>();

	[SerializeField]
	private List<StoryEventData> storyEventDatas = new List<StoryEventData>();

	[SerializeField]
	private List<RoomData> roomDatas = new List<RoomData>();

	[SerializeField]
	private List<TrialData> trialDatas = new List<TrialData>();

	[SerializeField]
	private List<GrantableRewardData> grantableRewardDatas = new List<GrantableRewardData>();

	/// <summary>
	/// Not serialized, so it starts empty on each load. It is filled only through
	/// AddGeneratedGrantableReward, which skips a reward already in the list.
	/// </summary>
	private readonly List<GrantableRewardData> generatedGrantableRewards = new List<GrantableRewardData>();

	public BalanceData GetBalanceData()
	{
		return balanceData;
	}

	public DialogueCollectionData GetDialogueCollectionData()
	{
		return dialogueCollectionData;
	}

	/// <summary>
	/// Returns the list itself rather than a copy, so a caller's changes alter this asset's
	/// contents. The same holds for the character and subtype getters.
	/// </summary>
	public List<CardData> GetAllCardData()
	{
		return cardDatas;
	}

	public List<CharacterData> GetAllCharacterData()
	{
		return characterDatas;
	}

	public List<SubtypeData> GetAllSubtypeData()
	{
		return subtypeDatas;
	}

	/// <summary>
	/// Returned through the read-only interface, so callers cannot add or remove rooms without a
	/// cast.
	/// </summary>
	public IReadOnlyList<RoomData> GetAllRoomData()
	{
		return roomDatas;
	}

	public CardData FindCardData(string idOrName)
	{
		return Find(cardDatas, idOrName);
	}

	public CharacterData FindCharacterData(string idOrName)
	{
		return Find(characterDatas, idOrName);
	}

	public CardUpgradeData FindCardUpgradeData(string idOrName)
	{
		return Find(cardUpgradeDatas, idOrName);
	}

	public CollectableRelicData FindCollectableRelicData(string idOrName)
	{
		return Find(collectableRelicDatas, idOrName);
	}

	public CovenantData FindCovenantData(string idOrName)
	{
		return Find(covenantDatas, idOrName);
	}

	public EnhancerData FindEnhancerData(string idOrName)
	{
		return Find(enhancerDatas, idOrName);
	}

	public MutatorData FindMutatorData(string idOrName)
	{
		return Find(mutatorDatas, idOrName);
	}

	public EndlessMutatorData FindEndlessMutatorData(string idOrName)
	{
		return Find(endlessMutatorDatas, idOrName);
	}

	public MapNodeData FindMapNodeData(string idOrName)
	{
		return Find(mapNodeDatas, idOrName);
	}

	public DialogueData FindDialogueData(string idOrName)
	{
		return Find(dialogueDatas, idOrName);
	}

	public StoryEventData FindStoryEventData(string idOrName)
	{
		return Find(storyEventDatas, idOrName);
	}

	public TrialData FindTrialData(string idOrName)
	{
		return Find(trialDatas, idOrName);
	}

	/// <summary>
	/// Authored rewards first, then the ones generated during the run.
	/// </summary>
	public GrantableRewardData FindGrantableRewardData(string idOrName)
	{
		// An authored reward shadows a generated one with the same ID or name, because the
		// authored list is searched completely first.
		return Find(grantableRewardDatas, idOrName) ?? Find(generatedGrantableRewards, idOrName);
	}

	public void AddGeneratedGrantableReward(GrantableRewardData reward)
	{
		if (!generatedGrantableRewards.Contains(reward))
		{
			generatedGrantableRewards.Add(reward);
		}
	}

	public void ClearGeneratedGrantableRewards()
	{
		generatedGrantableRewards.Clear();
	}

	/// <summary>
	/// The covenant unlocked at the given ascension level (from 1), or null past the last one.
	/// </summary>
	public CovenantData GetAscensionCovenantForLevel(int level)
	{
		// Level 0 and negative levels return null. For example, with 3 covenants, level 3 reads
		// index 2 and level 4 returns null.
		if (level < 1 || level > covenantDatas.Count)
		{
			return null;
		}
		return covenantDatas[level - 1];
	}

	private static T Find<T>(List<T> datas, string idOrName) where T : GameData
	{
		// A null or empty key returns null at once, so an asset whose ID is empty is never
		// matched.
		if (string.IsNullOrEmpty(idOrName))
		{
			return null;
		}
		// The whole list is scanned by ID before any name is tried, so an asset whose ID matches
		// wins over an earlier asset whose name matches. Null entries are skipped in both passes.
		foreach (T data in datas)
		{
			if (data != null && data.GetID() == idOrName)
			{
				return data;
			}
		}
		foreach (T data in datas)
		{
			if (data != null && data.name == idOrName)
			{
				return data;
			}
		}
		return null;
	}
}
