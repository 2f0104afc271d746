/*
 * Holds a clan's settings, authored as an asset from the editor's Create menu, and exposes them
 * through read-only getters; nothing here changes them. The champion getters all go through
 * GetChampionData, which turns an out-of-range index into null. The card, icon and locked-icon
 * getters then pass that null on instead of throwing. The list builders walk the champions in
 * their stored order.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// A clan: its champions and starter cards, how it looks, and what unlocks it.
/// </summary>
[CreateAssetMenu(fileName = "ClassData", menuName = "Hades/ClassData", order = 2101)]
public sealed class ClassData : GameData, IHasUnlockCriteria
{
	/// <summary>
	/// When the clan came to the game; in release order, so later eras compare greater.
	/// </summary>
	public enum ClanEra
	{
		Young,
		Phase2,
		Phase2Anniversary,
		/// <summary>
		/// All is declared after every era, so it compares greater than each of them.
		/// </summary>
		All
	}

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string titleKey;

	[SerializeField]
	private string storyID;

	[SerializeField]
	private ClanEra clanEra;

	[SerializeField]
	private bool isCrew;

	[SerializeField]
	private ClassCardStyle cardStyle;

	[SerializeField]
	private DLC requiredDlc;

	[SerializeField]
	private Sprite icon;

	[SerializeField]
	private Sprite iconLarge;

	/// <summary>
	/// Stays white unless the asset sets another colour.
	/// </summary>
	[SerializeField]
	private Color uiColorDark = Color.white;

	[SerializeField]
	private List<ChampionData> champions = new List<ChampionData>();

	[SerializeField]
	private List<CardData> starterCards = new List<CardData>();

	[SerializeField]
	private CardUpgradeData starterCardUpgrade;

	[SerializeField]
	private bool startsUnlocked;

	[SerializeField]
	private UnlockCriteria unlockCriteria;

	[SerializeField]
	private MetagameSaveData.TrackedValue classUnlockCondition;

	[SerializeField]
	private int classUnlockParam;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string classUnlockConditionKey;

	public string GetTitleKey()
	{
		return titleKey;
	}

	public string GetTitle()
	{
		// Localizes on every call, while GetTitleKey still returns the raw key.
		return titleKey.Localize();
	}

	public string GetStoryID()
	{
		return storyID;
	}

	public ClanEra GetClanEra()
	{
		return clanEra;
	}

	public bool IsCrew()
	{
		return isCrew;
	}

	public ClassCardStyle GetCardStyle()
	{
		return cardStyle;
	}

	public bool IsCardStyle(ClassCardStyle style)
	{
		return cardStyle == style;
	}

	public DLC GetRequiredDlc()
	{
		return requiredDlc;
	}

	public Sprite GetIcon()
	{
		return icon;
	}

	public Sprite GetIconLarge()
	{
		return iconLarge;
	}

	public Color GetUIColorDark()
	{
		return uiColorDark;
	}

	public ChampionData GetChampionData(int index)
	{
		// Both a negative index and one past the end give null. For example, index 3 with three
		// champions returns null.
		if (index < 0 || index >= champions.Count)
		{
			return null;
		}
		return champions[index];
	}

	public CardData GetChampionCard(int index)
	{
		// The null-conditional passes on the null from a bad index instead of throwing.
		return GetChampionData(index)?.championCardData;
	}

	public Sprite GetChampionIcon(int index)
	{
		return GetChampionData(index)?.championIcon;
	}

	public Sprite GetChampionLockedIcon(int index)
	{
		return GetChampionData(index)?.championLockedIcon;
	}

	public List<CardData> GetAllChampionCards()
	{
		// Entries keep champion order, and a champion without a card adds a null entry.
		List<CardData> cards = new List<CardData>(champions.Count);
		foreach (ChampionData champion in champions)
		{
			cards.Add(champion.championCardData);
		}
		return cards;
	}

	/// <summary>
	/// The clan's starter cards followed by each champion's own starter card.
	/// </summary>
	public List<CardData> GetAllStarterCards()
	{
		// Starts from a copy, so callers can change the result without touching the asset's list.
		// Duplicates already inside starterCards stay. A champion card is skipped only when it is
		// null or already collected. For example, starters [A, B] and champions with A and C give
		// [A, B, C].
		List<CardData> cards = new List<CardData>(starterCards);
		foreach (ChampionData champion in champions)
		{
			if (champion.starterCardData != null && !cards.Contains(champion.starterCardData))
			{
				cards.Add(champion.starterCardData);
			}
		}
		return cards;
	}

	public CardUpgradeData GetStarterCardUpgrade()
	{
		return starterCardUpgrade;
	}

	public bool GetStartsUnlocked()
	{
		return startsUnlocked;
	}

	public UnlockCriteria GetUnlockCriteria()
	{
		return unlockCriteria;
	}

	public MetagameSaveData.TrackedValue GetClassUnlockCondition()
	{
		return classUnlockCondition;
	}

	public int GetClassUnlockParam()
	{
		return classUnlockParam;
	}

	public string GetClassUnlockConditionKey()
	{
		return classUnlockConditionKey;
	}
}
