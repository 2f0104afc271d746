/*
 * Gives every target the unit ability held in ParamCardData, walking the target list from last to
 * first. It waits for each SetUnitAbility coroutine to finish before moving to the next target.
 */
using System.Collections;

[SearchWindowPath("Unit Abilities")]
public sealed class CardEffectSetUnitAbility : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        PropDescriptions descriptions = new PropDescriptions();

        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardData)] = new PropDescription("Ability");

        return descriptions;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        for(int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
        {
            // The same card data is passed to every target, together with a false flag.
            yield return cardEffectParams.targets[i].SetUnitAbility(cardEffectState.GetParamCardData(), false);
        }
    }
}
