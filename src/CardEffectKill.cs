/*
 * Sacrifices every target of the played card, one after another. The effect is usable only when
 * every target passes the base class's validity check, and the target subtype for that check is
 * set in the editor.
 */
using System.Collections;
using UnityEngine;


[SearchWindowPath("Damage")]
public sealed class CardEffectKill : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamSubtype)] = new("Target Subtype"),
        };
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers)
    {
        // An empty target list passes, since no target can fail.
        foreach (CharacterState target in cardEffectParams.targets)
        {
            if (!IsTargetValid(cardEffectState, target))
            {
                return false;
            }
        }

        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        foreach (CharacterState target in cardEffectParams.targets)
        {
            // Each sacrifice coroutine finishes before the next target is processed.
            yield return target.Sacrifice(cardEffectParams.playedCard);
        }
    }
}
