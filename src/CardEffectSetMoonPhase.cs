/*
 * Changes the moon phase to the value stored as an integer in ParamInt, but only while the combat
 * manager is in the player action phase. The integer is cast directly to PlayerManager.MoonPhase,
 * and the editor presents it as that enum. The effect always reports itself as affected by moon
 * phase, uses a fixed tooltip key and reports zero dynamic strength.
 */
using System.Collections;

[SearchWindowPath("Moon Phase")]
public class CardEffectSetMoonPhase : CardEffectBase, ICardEffectStatuslessTooltip, IMoonPhaseCardEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        PropDescriptions descriptions = new PropDescriptions();

        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new PropDescription("Moon Phase", "", typeof(PlayerManager.MoonPhase));

        return descriptions;
    }

    public bool GetIsAffectedByMoonPhase(CardEffectState effectState)
    {
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        CombatManager combatManager = coreGameManagers.GetCombatManager();

        // Outside the player action phase the effect ends at once and the phase stays unchanged.
        if (!combatManager.IsPlayerActionPhase())
        {
            yield break;
        }

        PlayerManager.MoonPhase newMoonPhase = (PlayerManager.MoonPhase)cardEffectState.GetParamInt();
        PlayerManager playerManager = coreGameManagers.GetPlayerManager();
        // Waits for the phase change to finish before the effect completes.
        yield return playerManager.SetMoonPhase(newMoonPhase);
    }

    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        return nameof(CardEffectSetMoonPhase);
    }

    public int GetDynamicStrength(CardEffectState cardEffectState, RelicManager relicManager)
    {
        return 0;
    }
}
