/*
 * Copies every upgrade carried by the card that spawned the self target onto each of the effect's
 * targets. Both the temporary and the permanent modifier sets of that spawner card are gathered.
 * Each upgrade is then cloned into a new state and applied to each target in turn, waiting on each
 * application. The tooltip methods list status IDs from the configured upgrade-data parameter, not
 * from the copied upgrades.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

[SearchWindowPath("Card Upgrade")]
public sealed class CardEffectCopyCardUpgradesToUnits : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            { CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData), new PropDescription("Card Upgrade Data") },
        };
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        return cardEffectParams.targets.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        // Without a self target there is no spawner card to copy from, so nothing is applied.
        if (cardEffectParams.selfTarget == null)
        {
            yield break;
        }

        // Make a copy of all card upgrade stacks in the card modifiers to be applied to the targets
        using var cardUpgradesHandle = GenericPools.GetList<CardStateModifiers>(out var cardUpgrades);
        // If the spawner card is null, the list stays empty and the loops below apply nothing.
        CardState sourceCard = cardEffectParams.selfTarget.GetSpawnerCard();
        if (sourceCard != null)
        {
            // Temporary modifiers are added first, so their upgrades are applied before the
            // permanent ones.
            if (sourceCard.GetTemporaryCardStateModifiers() != null)
            {
                cardUpgrades.Add(sourceCard.GetTemporaryCardStateModifiers());
            }

            if (sourceCard.GetCardStateModifiers() != null)
            {
                cardUpgrades.Add(sourceCard.GetCardStateModifiers());
            }
        }

        // Apply effect to each target
        foreach (var target in cardEffectParams.targets)
        {
            foreach (var stateModifier in cardUpgrades)
            {
                foreach (var cardUpgradeState in stateModifier.GetCardUpgrades())
                {
                    // Each application gets its own new CardUpgradeState, so targets never share
                    // an instance. Example: 2 targets, 3 temporary upgrades and 1 permanent
                    // upgrade give 8 ApplyCardUpgrade calls.
                    var newUpgrade = new CardUpgradeState();
                    newUpgrade.Setup(cardUpgradeState);
                    yield return target.ApplyCardUpgrade(newUpgrade);
                }
            }
        }
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
    {
        // Call Data version of method using the params from the data
        CardEffectData cardEffectData = cardEffectState.GetSourceCardEffectData();
        // Guards the static overload, which dereferences the upgrade data without checking it.
        if (cardEffectData.GetParamCardUpgradeData() != null)
        {
            GetTooltipsStatusList(cardEffectData, ref outStatusIdList);
        }
    }

    /// <summary>
    /// Static, so callers that hold only data can use it. It appends to the list without clearing
    /// it.
    /// </summary>
    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
    {
        foreach (var stateEffectStackData in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades())
        {
            outStatusIdList.Add(stateEffectStackData.statusId);
        }
    }
}
