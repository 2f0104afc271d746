/*
 * Applies a card upgrade asset to a card. The upgrade's filters and then the card's traits must
 * accept it. A fresh upgrade state is then stored as temporary or permanent, and trait-based magic
 * power scaling is reapplied to the card's upgrades.
 */
using LansaLix;
public static class CardUpgradeHelper
{
	public static readonly string UpgradeLifetimeEditorTooltip = string.Empty;

	public static readonly string UpgradeLifetimeTempOnlyEditorTooltip = string.Empty;

	/// <summary>
	/// Returns true only when the upgrade was stored. upgradeCopy stays set even when a trait
	/// refuses.
	/// </summary>
	public static bool TryApplyUpgradeToCard(CardState cardToUpgrade, CardUpgradeData upgradeData, bool isTemporaryUpgrade, bool isFromHiddenTrigger, ICoreGameManagers coreGameManagers, out CardUpgradeState upgradeCopy)
	{
		upgradeCopy = null;
		if (cardToUpgrade == null || upgradeData == null)
		{
			return false;
		}
		RelicManager relicManager = coreGameManagers.GetRelicManager();
		foreach (CardUpgradeMaskData filter in upgradeData.GetFilters())
		{
			if (!filter.FilterCard(cardToUpgrade, relicManager))
			{
				return false;
			}
		}
		upgradeCopy = new CardUpgradeState();
		upgradeCopy.Setup(upgradeData, isAdventureStart: false, isFromHiddenTrigger);
		bool allTraitsAllow = true;
		foreach (CardTraitState cardTraitState in cardToUpgrade.GetTraitStates())
		{
			// Short-circuits: once one trait refuses, later traits are not asked.
			allTraitsAllow = allTraitsAllow && cardTraitState.OnCardBeingUpgraded(cardToUpgrade, null, upgradeCopy, coreGameManagers);
		}
		if (allTraitsAllow)
		{
			RoomManager roomManager = coreGameManagers.GetRoomManager();
			CardManager cardManager = coreGameManagers.GetCardManager();
			if (isTemporaryUpgrade)
			{
				cardToUpgrade.GetTemporaryCardStateModifiers().AddUpgrade(upgradeCopy);
			}
			else
			{
				SaveManager saveManager = coreGameManagers.GetSaveManager();
				cardToUpgrade.Upgrade(upgradeCopy, saveManager);
			}
			// Runs after either storage path, once the new upgrade is already on the card.
			cardToUpgrade.ReapplyMagicPowerScalingFromTraitsToAllExistingUpgrades(roomManager, cardManager, relicManager);
			return true;
		}
		return false;
	}
}
