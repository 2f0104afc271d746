/*
 * Turns a qualifying monster spell's single-character, monster-targeting effects into room-wide
 * monster effects while the card is selected and the focus spawn point holds a monster. It
 * restores their source data targeting when the focus is elsewhere or the card is discarded. Both
 * test methods gate on IsCardOfInterest. Both apply paths edit, in place, the CardEffectState
 * objects of the card's direct effects and of its OnCast trigger effects. The changes stay on the
 * card state, so the revert paths are what return it to its data-defined targeting.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

public sealed class RelicEffectMonsterSpellSingleToTeamTargeting : RelicEffectBase,
    ISelectedCardUpdateRelicEffect,
    IOnDiscardNoConditionsRelicEffect
{
    public override bool CanApplyInPreviewMode => true;
    
    public override bool CanShowNotifications => false;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions();
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
    }

    /// <summary>
    /// Qualification depends on the card alone and not on the focus spawn point, so the apply step
    /// runs both to switch and to revert.
    /// </summary>
    public bool TestEffectSelectedCardUpdate(RelicEffectParams relicEffectParams, CardState selectedCardState, ICoreGameManagers coreGameManagers)
    {
        return IsCardOfInterest(selectedCardState);
    }
    
    public void ApplyEffectSelectedCardUpdate(RelicEffectParams relicEffectParams, CardState selectedCardState, SpawnPoint focusSpawnPoint, ICoreGameManagers coreGameManagers)
    {
        // A null focus reverts, but a spawn point with no character leaves the card's current
        // targeting as it is, whichever mode that is.
        if (focusSpawnPoint != null)
        {
            CharacterState focusTargetCharacterState = focusSpawnPoint.GetCharacterState();
            if (focusTargetCharacterState != null)
            {
                if (focusTargetCharacterState.GetTeamType() == Team.Type.Monsters)
                {
                    ChangeMonsterTargetingModeSingleToRoomSettings(selectedCardState);
                }
                else
                {
                    RevertTargetingModeToSourceDataSettings(selectedCardState);
                }
            }
        }
        else
        {
            RevertTargetingModeToSourceDataSettings(selectedCardState);
        }
    }
    
    /// <summary>
    /// Discards use the same gate so that a card leaving while switched to room targeting gets
    /// restored. A null discardCardParams or discardCard returns false instead of being
    /// dereferenced.
    /// </summary>
    public bool TestEffectOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        if (relicEffectParams.discardCardParams == null || relicEffectParams.discardCardParams.discardCard == null)
        {
            return false;
        }
        
        return IsCardOfInterest(relicEffectParams.discardCardParams.discardCard);
    }

    public IEnumerator ApplyEffectOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        // Assumes discardCardParams and its card are non-null, as TestEffectOnCardDiscarded
        // checks.
        CardState card = relicEffectParams.discardCardParams.discardCard;
        RevertTargetingModeToSourceDataSettings(card);
        yield break;
    }

    /// <summary>
    /// A card qualifies only if all of these hold: it is a monster spell, its targeted team
    /// includes Monsters, it has no position-changing or sacrifice effect, and at least one direct
    /// effect's source data uses DropTargetCharacter. Reading the source data target mode rather
    /// than the current one keeps a card qualifying after it has been switched to Room, which lets
    /// later updates and discards revert it.
    /// </summary>
    private bool IsCardOfInterest(CardState cardState)
    {
        if (cardState.GetCardType() != CardType.MonsterSpell)
        {
            return false;
        }

        Team.Type targetedTeamType = Team.Type.None;
        targetedTeamType = cardState.GetTargetedTeamType(targetedTeamType);
        // HasFlag passes whenever the Monsters bit is set, so a targeted team that combines
        // Monsters with other teams still qualifies.
        if (!targetedTeamType.HasFlag(Team.Type.Monsters))
        {
            return false;
        }

        if (cardState.HasCardEffect<ICardEffectChangesUnitPosition>())
        {
            return false;
        }

        if (cardState.HasCardEffect<CardEffectSacrifice>())
        {
            return false;
        }
        
        // Starts as NONE and becomes SingleTarget once any direct effect matches; OnCast trigger
        // effects are not inspected here.
        CardTargetMode targetMode = CardTargetMode.NONE;
        
        List<CardEffectState> cardEffectStates = cardState.GetEffectStates();
        foreach (CardEffectState cardEffectState in cardEffectStates)
        {
            if (cardEffectState.GetSourceCardEffectData() != null)
            {
                if (cardEffectState.GetSourceCardEffectData().GetTargetMode() == TargetMode.DropTargetCharacter)
                {
                    targetMode = CardTargetMode.SingleTarget;
                }
            }
        }
        
        return targetMode == CardTargetMode.SingleTarget;
    }

    /// <summary>
    /// Only effects currently in DropTargetCharacter mode with Monsters in their team flags are
    /// switched, and their team is narrowed to Monsters alone. For example, a drop-target effect on
    /// Monsters plus another team becomes a Room effect on Monsters only.
    /// </summary>
    private void ChangeMonsterTargetingModeSingleToRoomSettings(CardState selectedCardState)
    {
        List<CardEffectState> cardEffectStates = selectedCardState.GetEffectStates();
        foreach (CardEffectState cardEffectState in cardEffectStates)
        {
            if (cardEffectState.GetSourceCardEffectData() != null)
            {
                if (cardEffectState.GetTargetMode() == TargetMode.DropTargetCharacter && cardEffectState.GetTargetTeamType().HasFlag(Team.Type.Monsters))
                {
                    cardEffectState.SetTargetMode(TargetMode.Room);
                    cardEffectState.SetTargetTeamType(Team.Type.Monsters);
                }
            }
        }

        // Trigger effects are switched too, but only those of OnCast triggers; a null trigger list
        // skips this part.
        List<CardTriggerEffectState> cardTriggerEffectStates = selectedCardState.GetTriggers();
        if (cardTriggerEffectStates != null)
        {
            foreach (CardTriggerEffectState cardTriggerEffectState in cardTriggerEffectStates)
            {
                if (cardTriggerEffectState.GetTrigger() == CardTriggerData.Trigger.OnCast)
                {
                    foreach (CardEffectState cardEffectState in cardTriggerEffectState.GetCardEffectParams())
                    {
                        if (cardEffectState.GetSourceCardEffectData() != null)
                        {
                            if (cardEffectState.GetTargetMode() == TargetMode.DropTargetCharacter && cardEffectState.GetTargetTeamType().HasFlag(Team.Type.Monsters))
                            {
                                cardEffectState.SetTargetMode(TargetMode.Room);
                                cardEffectState.SetTargetTeamType(Team.Type.Monsters);
                            }
                        }
                    }   
                }
            }
        }
    }

    /// <summary>
    /// Restores target mode and team type from each effect's source data, for direct effects and
    /// OnCast trigger effects alike. It keys on the current team type containing Monsters, which
    /// every switched effect has, so effects aimed elsewhere keep their values. On a card that was
    /// never switched, it rewrites matching effects with their source data values.
    /// </summary>
    private void RevertTargetingModeToSourceDataSettings(CardState selectedCardState)
    {
        List<CardEffectState> cardEffectStates = selectedCardState.GetEffectStates();
        foreach (CardEffectState cardEffectState in cardEffectStates)
        {
            if (cardEffectState.GetSourceCardEffectData() != null)
            {
                if (cardEffectState.GetTargetTeamType().HasFlag(Team.Type.Monsters))
                {
                    TargetMode targetMode = cardEffectState.GetSourceCardEffectData().GetTargetMode();
                    cardEffectState.SetTargetMode(targetMode);
                    
                    Team.Type targetTeamType = cardEffectState.GetSourceCardEffectData().GetTargetTeamType();
                    cardEffectState.SetTargetTeamType(targetTeamType);
                }
            }
        }

        List<CardTriggerEffectState> cardTriggerEffectStates = selectedCardState.GetTriggers();
        if (cardTriggerEffectStates != null)
        {
            foreach (CardTriggerEffectState cardTriggerEffectState in cardTriggerEffectStates)
            {
                if (cardTriggerEffectState.GetTrigger() == CardTriggerData.Trigger.OnCast)
                {
                    foreach (CardEffectState cardEffectState in cardTriggerEffectState.GetCardEffectParams())
                    {
                        if (cardEffectState.GetSourceCardEffectData() != null)
                        {
                            if (cardEffectState.GetTargetTeamType().HasFlag(Team.Type.Monsters))
                            {
                                TargetMode targetMode = cardEffectState.GetSourceCardEffectData().GetTargetMode();
                                cardEffectState.SetTargetMode(targetMode);
                    
                                Team.Type targetTeamType = cardEffectState.GetSourceCardEffectData().GetTargetTeamType();
                                cardEffectState.SetTargetTeamType(targetTeamType);
                            }
                        }
                    }
                }
            }   
        }
    }
}
