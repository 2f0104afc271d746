/*
 * Keeps listed status effects from being removed on characters of a configured team. It answers
 * the should-remove query with false for matches and true for everything else.
 */
using UnityEngine;

public sealed class RelicEffectPreventStatusEffectDecay : RelicEffectBase, IShouldRemoveStatusEffectRelicEffect
{
    public override bool CanApplyInPreviewMode => true;
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamSourceTeam)]
                = new PropDescription("Target Team"),
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamStatusEffects)]
                = new PropDescription("Status Effects")
        };
    }

    public bool GetShouldRemove(GetShouldRemoveRelicEffectParams relicEffectParams) {
        Team.Type team = _srcRelicEffectData.GetParamSourceTeam();
        // A zero team value matches every character. For example, with team Monsters and a listed
        // status, a monster's copy returns false and is kept, while another team's copy returns
        // true.
        if (team == 0 || team == relicEffectParams.characterState.GetTeamType()) {
            foreach (StatusEffectStackData statusEffectStackData in GetStatusEffects()) {
                if (statusEffectStackData.statusId == relicEffectParams.statusId) {
                    return false;
                }
            }
        }

        return true;
    }
    
    public StatusEffectStackData[] GetStatusEffects()
    {
        return _srcRelicEffectData.GetParamStatusEffects();
    }
}
