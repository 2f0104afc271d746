using UnityEngine;

/// <summary>
/// Upgrades the main champion: the player picks one of the next upgrades of its upgrade tree on
/// the champion upgrade screen. At the start of a run, a number of upgrades can be applied at
/// random instead.
/// </summary>
public sealed class ChampionUpgradeRewardData : GrantableRewardData
{
	[SerializeField]
	[Tooltip("Upgrades applied at random to the champion when the run starts.")]
	private int numStartingUpgrades;

	public override InteractionType interactionType => InteractionType.Draft;

	/// <summary>
	/// One pick, and one more for each extra upgrade the relics in play give.
	/// </summary>
	public override int NumUses
	{
		get
		{
			int uses = 1;
			RelicManager relicManager = AllGameManagers.Instance != null ? AllGameManagers.Instance.GetRelicManager() : null;
			if (relicManager != null)
			{
				foreach (RelicEffectExtraChampionUpgrades effect in relicManager.GetRelicEffects(new System.Collections.Generic.List<RelicEffectExtraChampionUpgrades>()))
				{
					uses += effect.ExtraUpgrades;
				}
			}
			return uses;
		}
	}

	public override void GrantReward(GrantParams grantParams)
	{
		SaveManager grantSaveManager = grantParams.coreGameManagers.GetSaveManager();
		ChampionData championData = grantSaveManager.GetMainChampionData();
		string classId = grantSaveManager.GetMainClass()?.GetID();
		DoUIScreenConfirmationFlow(ScreenName.ChampionUpgrade, grantParams, (IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation) =>
		{
			ChampionUpgradeScreen championUpgradeScreen = screen as ChampionUpgradeScreen;
			championUpgradeScreen.Setup(classId, championData.upgradeTree, grantParams, result => screenSetupConfirmation(result));
		}, RewardGrantedCallbackTiming.OnItemChosen);
	}

	/// <summary>
	/// Puts numStartingUpgrades upgrades of the main champion's tree on its card in the deck,
	/// each replacing the earlier upgrades of its path.
	/// </summary>
	public void ApplyStartingUpgradesFromPoolToChampion(SaveManager startSaveManager)
	{
		ChampionData championData = startSaveManager.GetMainChampionData();
		string classId = startSaveManager.GetMainClass()?.GetID();
		CardState championCardState = startSaveManager.GetDeckState().Find(cardState => cardState.IsChampionCard() && cardState.GetLinkedClassID() == classId);
		if (championData == null || championData.upgradeTree == null || championCardState == null)
		{
			return;
		}
		for (int i = 0; i < numStartingUpgrades; i++)
		{
			foreach (CardUpgradeData upgrade in championData.upgradeTree.GetRandomChoices(1, championCardState))
			{
				CardUpgradeState upgradeState = new CardUpgradeState();
				upgradeState.Setup(upgrade);
				championCardState.Upgrade(upgradeState, startSaveManager);
				championCardState.RemoveEarlierTreeUpgrades(upgradeState, championData.upgradeTree);
			}
		}
	}
}
