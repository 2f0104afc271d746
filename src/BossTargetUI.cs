/*
 * Shows a boss scenario's icon and tooltips on this UI element. Set caches the tooltip provider on
 * the same object, swaps the icon sprite, clears old tooltips, adds the first enemy relic's
 * tooltips if any, then puts a boss title tooltip first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using DG.Tweening;

public sealed class BossTargetUI : MonoBehaviour
{
    [SerializeField] Image bossTargetIcon;
    [SerializeField, LocalizedTextKey(false, true)]
    string bossTargetTooltipTitleKey;

    TooltipProviderComponent tooltipProvider;

    public void Set(ScenarioData bossScenario)
    {
        if (tooltipProvider == null)
        {
            // If the component is missing, the lookup repeats on every call and Set returns early.
            tooltipProvider = GetComponent<TooltipProviderComponent>();
        }

        if (bossScenario == null || tooltipProvider == null)
        {
            return;
        }

        bossTargetIcon.sprite = bossScenario.GetBossIcon();

        tooltipProvider.ClearTooltips();

        // Only the first relic gets tooltips.
        if (bossScenario.GetEnemyRelicData().Length > 0)
        {
            RelicState bossRelicState = new RelicState(bossScenario.GetEnemyRelicData()[0]);
            
            TooltipGenerator.GetRelicTooltips(
                tooltipProvider.Tooltips, 
                bossRelicState, 
                StatusEffectManager.Instance,
                null,
                TooltipGenerator.OptionalFlags.DynamicInfo,
                null
            );
        }

        // Inserted at index 0 after the relic tooltips, so the title always leads the list.
        tooltipProvider.Tooltips.Insert(0, new TooltipContent(
            bossScenario.GetBattleName(), 
            bossScenario.GetBattleDescription(), 
            TooltipDesigner.TooltipDesignType.BossTitle
        ));
    }
}
