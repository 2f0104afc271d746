using UnityEngine;

/// <summary>
/// A challenge run: the clans and champions it is played with, its covenant level and its pyre
/// heart, all fixed.
/// </summary>
[CreateAssetMenu(fileName = "SpChallengeData", menuName = "Hades/SpChallengeData", order = 2217)]
public sealed class SpChallengeData : GameData, ICheatSearchable
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	private ClassData mainClan;

	[SerializeField]
	private int mainChampionIndex;

	[SerializeField]
	private ClassData alliedClan;

	[SerializeField]
	private int alliedChampionIndex;

	[SerializeField]
	private int covenantLevel;

	[SerializeField]
	private CharacterData pyreHeartCharacterData;

	public string Cheat_GetNameEnglish()
	{
		return nameKey.LocalizeEnglish();
	}

	public ClassData GetMainClan()
	{
		return mainClan;
	}

	public int GetMainChampionIndex()
	{
		return mainChampionIndex;
	}

	public ClassData GetAlliedClan()
	{
		return alliedClan;
	}

	public int GetAlliedChampionIndex()
	{
		return alliedChampionIndex;
	}

	public int GetCovenantLevel()
	{
		return covenantLevel;
	}

	public CharacterData GetPyreHeartCharacterData()
	{
		return pyreHeartCharacterData;
	}
}
