/*
 * Sets every target's current health to the ParamInt value and passes the target's own max HP
 * along unchanged. It completes without waiting.
 */
using System.Collections;

public class CardEffectSetHealth : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        PropDescriptions descriptions = new PropDescriptions();

        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new PropDescription("Health");

        return descriptions;
    }
    
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        int Health = cardEffectState.GetParamInt();

        foreach(CharacterState character in cardEffectParams.targets)
        {
            // A target's max HP is left as it is, so only current health changes.
            character.SetHealth(Health, character.GetMaxHP());
        }
        yield break;
    }
}
