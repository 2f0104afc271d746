using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the asset loading manager loads beyond a run's own content: the game data, the card pools
/// and characters always loaded, and the session-long bundles.
/// </summary>
[CreateAssetMenu(fileName = "AssetLoadingData", menuName = "Hades/AssetLoadingData", order = 2507)]
public sealed class AssetLoadingData : GameData
{
	[SerializeField]
	private AllGameData allGameData;

	[SerializeField]
	private BundlesAlwaysLoaded bundlesAlwaysLoaded;

	[SerializeField]
	private List<CardPool> cardPoolsAlwaysLoad = new List<CardPool>();

	[SerializeField]
	private List<CardPool> cardPoolsAll = new List<CardPool>();

	[SerializeField]
	private List<CharacterData> charactersAlwaysLoad = new List<CharacterData>();

	public AllGameData AllGameData => allGameData;

	public BalanceData BalanceData => allGameData.GetBalanceData();

	public BundlesAlwaysLoaded BundlesAlwaysLoaded => bundlesAlwaysLoaded;

	public List<CardPool> CardPoolsAlwaysLoad => cardPoolsAlwaysLoad;

	public List<CardPool> CardPoolsAll => cardPoolsAll;

	public List<CharacterData> CharactersAlwaysLoad => charactersAlwaysLoad;
}
