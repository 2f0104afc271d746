/*
 * Relic effect that appends extra card upgrades to a list the caller supplies, instead of
 * returning a list.
 */
using System.Collections.Generic;

public interface IAddAdditionalCardUpgradesRelicEffect : IRelicEffect
{
	void GetAdditionalCardUpgrades(ISystemManagers systemManagers, List<DeckScreen.AdditionalUpgrade> cardUpgradeDatas);
}
