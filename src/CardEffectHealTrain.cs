/*
 * Heals the player's tower by a fixed amount adjusted by the parent card's traits, and reflects
 * the heal on the pyre heart. ApplyEffect chains the traits and adds the configured amount.
 * Outside preview mode it applies a heal clamped to missing HP and shows it on the pyre heart. In
 * preview mode it only displays the projected HP. TestEffect passes when at least one target is
 * the pyre heart, and in preview mode TestEffectOnTarget rejects every target while a non-pyre
 * room is selected.
 */
using System.Collections;
using UnityEngine;


[SearchWindowPath("Pyre")]
public class CardEffectHealTrain : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new("Heal Amount"),
        };
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        SaveManager saveManager = coreGameManagers.GetSaveManager();
        PlayerManager playerManager = coreGameManagers.GetPlayerManager();
        int healAmount = 0;

        bool inPreview = saveManager.PreviewMode;
        
        CardState parentCardState = cardEffectState.GetParentCardState();
        if (parentCardState != null)
        {
            CardTraitState.ApplyingHealParameters parameters;
            // Traits run in order, each turning the previous total into the next, starting from 0.
            // The parameter is added only after the chain, so the traits never see it.
            foreach (CardTraitState traitState in parentCardState.GetTraitStates())
            {
                parameters.healAmount = healAmount;
                healAmount = traitState.OnApplyingTrainHeal(parameters, coreGameManagers);
            }
        }

        healAmount += cardEffectState.GetParamInt();
        PyreRoomState pyreRoom = coreGameManagers.GetRoomManager().GetPyreRoom();
        CharacterState pyreHeart = pyreRoom != null ? pyreRoom.GetPyreHeart() : null;

        if (!inPreview)
        {
            // For example, a total of 8 with only 3 HP missing heals 3, and 3 is what the UI popup
            // reports.
            healAmount = Mathf.Min(saveManager.GetMaxTowerHP() - playerManager.GetTowerHP(), healAmount);
            playerManager.HealTowerHP(healAmount);

            if (pyreHeart != null && pyreRoom != null)
            {
                pyreHeart.GetCharacterUI().ApplyStateToUI(pyreRoom.GetPyreHeart(), sysManagers.GetPopupNotificationManager(), healAmount, false, true);
            }
        }
        else if(pyreHeart != null)
        {
            pyreHeart.PreviewHpOnPyreHeart(Mathf.Min(saveManager.GetTowerHP() + healAmount, saveManager.GetMaxTowerHP()));
        }

        yield break;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        // An empty target list yields false, so the effect cannot be used without a target.
        foreach(CharacterState character in cardEffectParams.targets)
        {
            if(TestEffectOnTarget(cardEffectState, cardEffectParams, character, coreGameManagers))
                return true;
        }
        return false;
    }

    public override bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        CharacterState target, ICoreGameManagers coreGameManagers)
    {
        if(coreGameManagers.GetSaveManager().PreviewMode)
        {
            // The selected room matters only in preview mode. When no room is selected, the check
            // falls through to the pyre heart test.
            RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
            if (selectedRoom != null && !selectedRoom.GetIsPyreRoom())
            {
                return false;
            }
        }

        return target.IsPyreHeart();
    }
}
