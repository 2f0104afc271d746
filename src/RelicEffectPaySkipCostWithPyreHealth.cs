/*
 * Makes skipping a draft cost pyre health instead of gold, starting at 2 and rising by one for
 * each completed battle with an outer train boss. The extra amount lives in RelicPersistentState,
 * so Initialize and the end-of-battle hook both rebuild the cost as the base plus that stored
 * amount.
 */
using UnityEngine;

public sealed class RelicEffectPaySkipCostWithPyreHealth : RelicEffectBase, IModifyDraftSkipRelicEffect, ITurnPhaseEndOfBattleRelicEffect
{
    private const int _basePyreHealthCostForSkipping = 2;
    public int PyreHealthCostForSkipping { get; private set; }
    public int GoldForSkipping => 0;
    public bool CostsPyreHealthInsteadOfGold => true;
    public bool HideSkipButton => false;
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        SaveManager saveManager = AllGameManagers.Instance?.GetSaveManager();
        RelicPersistentState relicPersistentState = saveManager?.GetRelicPersistentState();

        PyreHealthCostForSkipping = _basePyreHealthCostForSkipping;
        // A missing game manager instance, save manager or persistent state counts as no
        // additional cost, leaving the base value of 2.
        PyreHealthCostForSkipping += relicPersistentState?.GetAdditionalPyreHealthCostForSkipping() ?? 0;
    }

    public void ApplyEffectEndOfBattle(ScenarioData completedScenario, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        if (completedScenario != null && completedScenario.HasOuterTrainBoss()) {
            SaveManager saveManager = AllGameManagers.Instance?.GetSaveManager();
            RelicPersistentState relicPersistentState = saveManager?.GetRelicPersistentState();
            int currentAdditionalCost = relicPersistentState?.GetAdditionalPyreHealthCostForSkipping() ?? 0;
            // For example, a stored extra of 1 becomes 2, giving a skip cost of 4. If the
            // persistent state is missing, the property still rises to 3 but nothing is saved.
            currentAdditionalCost += 1;
            relicPersistentState?.SetAdditionalPyreHealthCostForSkipping(currentAdditionalCost);
            PyreHealthCostForSkipping = _basePyreHealthCostForSkipping;
            PyreHealthCostForSkipping += currentAdditionalCost;
        }
    }
}
