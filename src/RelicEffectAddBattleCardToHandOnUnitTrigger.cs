/*
 * Gives the player extra cards in hand during battle when a character trigger fires for a matching
 * team and subtype. TestCharacterTriggerEffect filters each trigger event.
 * ApplyCharacterTriggerEffect then draws count random cards from the inherited cardPool, waits for
 * each card's assets to load, and adds it to the hand. It notifies the relic manager once if any
 * add succeeded. Initialize reads all parameters from the relic effect data and has to run before
 * either method.
 */
using LansaLix;
using LansaLix.Loading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddBattleCardToHandOnUnitTrigger : RelicEffectAddCardBase, ICharacterActionRelicEffect, IRelicEffect, ITriggerRelicEffect {
    // Fields ~
    private CharacterTriggerData.Trigger trigger;
    private Team.Type sourceTeam;
    private SubtypeData characterSubtype = SubtypeData.None;
    private int count;
    private CardUpgradeData upgradeData;

    // Properties ~
    public override bool CanApplyInPreviewMode => false;

    // Methods ~
    public override PropDescriptions CreateEditorInspectorDescriptions() {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamCardPool, "Card Pool");
        builder.Add(RelicEffectFieldNames.ParamSourceTeam, "Source Team");
        builder.Add(RelicEffectFieldNames.ParamInt, "Count");
        builder.Add(RelicEffectFieldNames.ParamTrigger, "Trigger");
        builder.Add(RelicEffectFieldNames.ParamCharacterSubtype, "Required Subtype");
        builder.Add(RelicEffectFieldNames.ParamCardUpgradeData, "Temp Upgrade");
        return builder.Build();
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        // The subtype check runs first, so a character that fails it is rejected before trigger
        // and team are compared.
        if (!relicEffectParams.characterState.GetCharacterManager().DoesCharacterPassSubtypeCheck(relicEffectParams.characterState, characterSubtype)) {
            return false;
        }
        if (relicEffectParams.trigger == trigger && relicEffectParams.characterState.GetTeamType() == sourceTeam) {
            // For the Die trigger, a character that is still alive is rejected unless paramInt
            // equals 1.
            if (trigger == CharacterTriggerData.Trigger.Die && relicEffectParams.characterState.IsAlive && relicEffectParams.paramInt != 1) {
                return false;
            }
            return true;
        }
        return false;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        bool relicTriggered = false;
        for (int i = 0; i < count; i++) {
            if (cardPool != null) {
                var newCardData = cardPool.GetRandomChoice(RngId.Battle);
                CardManager.AddCardUpgradingInfo upgrade = null;
                if (upgradeData != null) {
                    upgrade = new CardManager.AddCardUpgradingInfo();
                    // The upgrade is flagged as temporary and is only built when upgrade data is
                    // configured; otherwise AddCard receives null.
                    upgrade.tempCardUpgrade = true;
                    upgrade.upgradeDatas.Add(upgradeData);
                }
                // The loading callback sets this flag, and the coroutine suspends until it is set,
                // so AddCard only runs after the card's assets have loaded.
                bool loadingDone = false;
                LoadingScreen.AddTask(new LansaLix.Loading.LoadAdditionalCards(new List<CardData> { newCardData }, true, LoadingScreen.DisplayStyle.Spinner, () => {
                    loadingDone = true;
                }), true);
                yield return new WaitUntil(() => loadingDone);
                // The loop index and the total count are passed to AddCard. A null result counts
                // as a failed add and does not mark the relic as triggered.
                if (coreGameManagers.GetCardManager().AddCard(newCardData, CardPile.HandPile, i, count, true, false, upgrade) != null) {
                    relicTriggered = true;
                }
            }
        }
        // The notification is sent at most once per application, however many cards were added.
        if (relicTriggered) {
            NotifyRelicTriggered(coreGameManagers.GetRelicManager(), relicEffectParams.characterState);
        }
    }

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        trigger = relicEffectData.GetParamTrigger();
        sourceTeam = relicEffectData.GetParamSourceTeam();
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
        // Count is clamped to at least 1, so a parameter of 0 or -2 still adds one card.
        count = Mathf.Max(relicEffectData.GetParamInt(), 1);
        upgradeData = relicEffectData.GetParamCardUpgradeData();
    }

    public CharacterTriggerData.Trigger GetTrigger() {
        return trigger;
    }

    public bool HideTriggerTooltip() {
        return false;
    }
}
