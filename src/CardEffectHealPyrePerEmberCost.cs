/*
 * Heals the player's tower, which is shown through the pyre heart, by an amount scaled by the
 * energy paid for the played card. ApplyEffect first lets the parent card's traits build a base
 * heal, then adds the configured amount and multiplies by the energy spent. Outside preview mode
 * it applies the heal, clamped to missing HP, and shows it on the pyre heart's UI. In preview mode
 * it only displays the projected HP. Both test methods accept every case.
 */
using System.Collections;
using UnityEngine;


[SearchWindowPath("Pyre")]
public class CardEffectHealPyrePerEmberCost : CardEffectBase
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
        CardStatistics cardStats = coreGameManagers.GetCardManager().GetCardStatistics();
        MonsterManager monsterManager = coreGameManagers.GetMonsterManager();
        RelicManager relicManager = coreGameManagers.GetRelicManager();
        int healAmount = 0;

        bool inPreview = saveManager.PreviewMode;
        
        CardState parentCardState = cardEffectState.GetParentCardState();
        // Falls back to 1 when there is no played card, which leaves the heal unscaled. For
        // consume-remaining-energy cards, the cost actually paid on the last play is used instead
        // of the listed cost.
        int energySpent = 1;
        if (cardEffectParams.playedCard != null)
        {
            if (cardEffectParams.playedCard.IsConsumeRemainingEnergyCostType())
            {
                energySpent = cardEffectParams.playedCard.GetLastPlayedCost();
            }
            else
            {
                energySpent = cardEffectParams.playedCard.GetCost(cardStats, monsterManager, relicManager);     
            }
        }

        if (parentCardState != null)
        {
            CardTraitState.ApplyingHealParameters parameters;
            // Each trait receives the running total from the previous trait and returns the new
            // total, so trait order matters. The chain starts at 0.
            foreach (CardTraitState traitState in parentCardState.GetTraitStates())
            {
                parameters.healAmount = healAmount;
                healAmount = traitState.OnApplyingTrainHeal(parameters, coreGameManagers);
            }
        }

        healAmount += cardEffectState.GetParamInt();

        // Worked example: traits give 2, the parameter is 3 and 2 energy was spent, so the heal is
        // (2 + 3) * 2 = 10. A play that cost 0 heals nothing.
        healAmount *= energySpent;
        PyreRoomState pyreRoom = coreGameManagers.GetRoomManager().GetPyreRoom();
        CharacterState pyreHeart = pyreRoom != null ? pyreRoom.GetPyreHeart() : null;

        if (!inPreview)
        {
            // Clamps to missing HP: with max 50 and current 45, a heal of 10 becomes 5. The
            // clamped value is also what the popup shows.
            healAmount = Mathf.Min(saveManager.GetMaxTowerHP() - playerManager.GetTowerHP(), healAmount);
            playerManager.HealTowerHP(healAmount);

            if (pyreHeart != null && pyreRoom != null)
            {
                pyreHeart.GetCharacterUI().ApplyStateToUI(pyreRoom.GetPyreHeart(), sysManagers.GetPopupNotificationManager(), healAmount, false, true);
            }
        }
        else if(pyreHeart != null)
        {
            // Preview leaves HP untouched and only displays the result, capped at max HP.
            pyreHeart.PreviewHpOnPyreHeart(Mathf.Min(saveManager.GetTowerHP() + healAmount, saveManager.GetMaxTowerHP()));
        }

        yield break;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        return true;
    }

    public override bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        CharacterState target, ICoreGameManagers coreGameManagers)
    {
        return true;
    }
}
