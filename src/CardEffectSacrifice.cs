/*
 * Sacrifices target units and can fire the activating unit's own-ability trigger first. For
 * RandomInRoom, RecollectTargets rebuilds the target list, filters it by the subtype parameter and
 * cuts it to one random unit. Both TestEffect and ApplyEffect call it, so the test answers for the
 * same filtered pool the effect acts on. When a unit ability sacrifices units, ApplyEffect first
 * runs OnOwnAbilityActivated on the activating unit, but only if that unit is among the targets.
 * It then sacrifices every target and passes that unit along. Setup stores the state that
 * GetTooltipBaseKey later reads.
 */
using System.Collections;
using System.Collections.Generic;

[SearchWindowPath("Units")]
public sealed class CardEffectSacrifice : CardEffectBase, ICardEffectStatuslessTooltip
{
    /// <summary>
    /// The effect makes its own random pick for RandomInRoom in RecollectTargets, and it reports
    /// false here.
    /// </summary>
    public override bool CanRandomizeTargetMode => false;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        PropDescriptions descriptions = new PropDescriptions();

        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStr)] = new PropDescription(
            "Targets Status Effect Id",
            "For target mode FrontWithStatus, gets the front target with this status effect.");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamSubtype)] = new PropDescription("Target Subtype");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool)] = new PropDescription(
            "Do Not Fully Remove",
            "Whether to immediately remove the dead unit from the room.");

        return descriptions;
    }

    /// <summary>
    /// Holds the state from the last Setup call and stays null until then. GetTooltipBaseKey reads
    /// this field, not its own parameter.
    /// </summary>
    private CardEffectState cachedState = null;
    public override void Setup(CardEffectState cardEffectState)
    {
        cachedState = cardEffectState;
        base.Setup(cardEffectState);
    }

    private void RecollectTargets(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        // Other target modes keep the targets the caller supplied, unchanged.
        if(cardEffectState.GetTargetMode() != TargetMode.RandomInRoom)
        {
            return;
        }

        SaveManager saveManager = coreGameManagers.GetSaveManager();

        // Fills cardEffectParams.targets with every candidate before the subtype filter runs.
        TargetHelper.CollectTargets(cardEffectState, cardEffectParams, coreGameManagers, saveManager.PreviewMode);

        // Filter targets by subtype
        for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
        {
            CharacterState character = cardEffectParams.targets[i];
            if (!character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, cardEffectState.GetParamSubtype()))
            {
                cardEffectParams.targets.RemoveAt(i);
            }
        }

        // If no candidate passes the subtype check, the list is left empty, and TestEffect returns
        // false.
        if (cardEffectParams.targets.Count > 0)
        {
            // Preview picks draw from RngId.Preview, and real plays draw from
            // RngId.MonsterCardPlayOrder.
            RngId rngId = (saveManager.PreviewMode) ? RngId.Preview : RngId.MonsterCardPlayOrder;
            CharacterState target = cardEffectParams.targets[RandomManager.Range(0, cardEffectParams.targets.Count, rngId)];
            // Replaces the filtered list with the single chosen unit, so at most one unit is
            // sacrificed in this mode.
            cardEffectParams.targets.Clear();
            cardEffectParams.targets.Add(target);
        }
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        RecollectTargets(cardEffectState, cardEffectParams, coreGameManagers);
        // In RandomInRoom mode this is true when at least one unit passed the subtype filter. In
        // other modes it is true when any target was supplied.
        return (cardEffectParams.targets.Count > 0);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        // Targets are collected and drawn again here, so the random unit need not be the one drawn
        // during TestEffect.
        RecollectTargets(cardEffectState, cardEffectParams, coreGameManagers);

        // Unit is sacrificed directly -> trigger OnOwnAbilityActivated
        CharacterState triggeredCharacter = null;
        if (cardEffectParams.playedCard != null && cardEffectParams.playedCard.IsUnitAbility()
            && cardEffectParams.characterThatActivatedAbility != null)
        {
            // Need to make sure the just sacrificed character is in the target area (ie. Mosco [Split Banner] sacrificed Augur wouldn't work as they are in the middle)
            triggeredCharacter = cardEffectParams.characterThatActivatedAbility;
            // Only an activating unit that is itself in the target set gets the trigger.
            // triggeredCharacter is still passed to Sacrifice below either way.
            if (cardEffectParams.targets.Contains(triggeredCharacter))
            {
                yield return coreGameManagers.GetCombatManager().QueueAndRunTrigger(triggeredCharacter, CharacterTriggerData.Trigger.OnOwnAbilityActivated);
            }
        }

        foreach (CharacterState target in cardEffectParams.targets)
        {
            bool bDoNotFullyRemove = cardEffectState.GetParamBool();

            // triggeredCharacter stays null unless the played card is a unit ability with an
            // activating character.
            yield return target.Sacrifice(cardEffectParams.playedCard, false, bDoNotFullyRemove, triggeredCharacter);
        }
    }

    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        string overrideKeyPostfix = string.Empty;
        // With no cached state the plain key is returned. With a cached state whose subtype is
        // none, the key becomes "CardEffectSacrifice_NoSubtype".
        if (cachedState != null && cachedState.GetParamSubtype().IsNone)
        {
            overrideKeyPostfix = "_NoSubtype";
        }
        return nameof(CardEffectSacrifice) + overrideKeyPostfix;
    }

    public override string GetDescriptionAsTrait(CardEffectState cardEffectState)
    {
        // Both a null subtype and a none subtype fall through to the generic trait text.
        if (cardEffectState.GetParamSubtype() != null && !cardEffectState.GetParamSubtype().IsNone)
        {
            return string.Format("CardEffectSacrifice_AsTrait_WithSubtype".Localize(),
                cardEffectState.GetParamSubtype().LocalizedName);
        }
        return "CardEffectSacrifice_AsTrait".Localize();
    }

    public int GetDynamicStrength(CardEffectState cardEffectState, RelicManager relicManager)
    {
        return 0;
    }
}
