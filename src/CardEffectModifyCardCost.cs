/*
 * Adds a temporary cost modifier to each card in hand whose type matches the effect's target card
 * type. The effect does not run in preview mode.
 */
using System.Collections;
using UnityEngine;

[SearchWindowPath("Cards")]
public sealed class CardEffectModifyCardCost : CardEffectBase
{
    public override bool CanApplyInPreviewMode => false;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new("Increase Cost Amount", "If negative, decreases cost"),
        };
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        CardUpgradeState modifyCostUpgrade = new CardUpgradeState();
        modifyCostUpgrade.Setup();
        // The parameter is negated because it is stored as a reduction. A parameter of 2 gives a
        // reduction of -2, raising both normal and X costs by 2, while -1 lowers them by 1.
        modifyCostUpgrade.SetCostReduction(-cardEffectState.GetParamInt());
        modifyCostUpgrade.SetXCostReduction(-cardEffectState.GetParamInt());

        foreach (CardState cardInHand in coreGameManagers.GetCardManager().GetHand())
        {
            if(cardInHand.GetCardType() == cardEffectState.GetTargetCardType())
                cardInHand.GetTemporaryCardStateModifiers().AddUpgrade(modifyCostUpgrade);
        }
        yield break;
    }
}
