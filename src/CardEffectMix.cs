/*
 * Runs the elixir mix action: one or more drafts in which the player either picks a new elixir
 * card or picks an upgrade for the elixir already in hand. ApplyEffect asks relic effects how many
 * mixes to run and, for each mix, how many options to offer, then inspects the hand to choose the
 * kind of draft. Both drafts pick random options with the battle RNG and open the elixir screen.
 * They then wait for the player's choice, record it on the combat manager, and pause for the
 * configured post-mix delay. GetDynamicStrength exposes the first mix's option count for tooltips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.UI;

[SearchWindowPath("Clan")]
public class CardEffectMix : CardEffectBase, ICardEffectStatuslessTooltip
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new()
        {
            [CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new("Amount"),
        };
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers)
    {
        return true;
    }

    /// <summary>
    /// Returns how many options one mix offers. The first mix (mixCount 0) starts from the card's
    /// parameter. Later mixes start from 0 and take the override of the last relic effect reporting
    /// a nonzero one. Every relic effect's bonus is then added, and the result is at least 1.
    /// Example: parameter 3 with one relic giving override 2 and bonus 1 yields 4 for the first mix
    /// and 3 for each later mix. With no override relic, later mixes get only the bonus, floored to
    /// 1.
    /// </summary>
    private int GetMixAmount(int mixCount, CardEffectState cardEffectState, RelicManager relicManager)
    {
        int mixAmount = cardEffectState.GetParamInt();
        using (GenericPools.GetList(out List<IAdjustMixAmountRelicEffect> adjustMixAmountEffects))
        {
            if (mixCount > 0)
            {
                // check for mix amount overrides
                mixAmount = 0;
                foreach (IAdjustMixAmountRelicEffect effect in relicManager.GetRelicEffects(adjustMixAmountEffects))
                {
                    if (effect.GetMixAmountsForAdditionalMixes() != 0)
                    {
                        mixAmount = effect.GetMixAmountsForAdditionalMixes();
                    }
                }
            }

            // add bonus mix amount
            foreach (IAdjustMixAmountRelicEffect effect in relicManager.GetRelicEffects(adjustMixAmountEffects))
            {
                mixAmount += effect.GetAdditionalMixAmount();
            }
            return Mathf.Max(mixAmount, 1);
        }
    }

    /// <summary>
    /// Starts at one mix and adds extra mixes only from relic effects whose conditions pass. With
    /// two passing effects that add 1 each, three mixes run. ApplyEffect calls this once, before
    /// any draft begins.
    /// </summary>
    private int GetNumMixes(CardEffectState cardEffectState, ICoreGameManagers coreGameManagers)
    {
        RelicManager relicManager = coreGameManagers.GetRelicManager();
        int numMixes = 1;
        using (GenericPools.GetList(out List<IAdjustMixAmountRelicEffect> adjustMixAmountEffects))
        {
            foreach (IAdjustMixAmountRelicEffect effect in relicManager.GetRelicEffects(adjustMixAmountEffects))
            {
                if (effect.CheckConditionsAndNotifyTriggered(coreGameManagers))
                {
                    numMixes += effect.GetAdditionalMixes();
                }
            }
            
            return numMixes;
        }
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        // Preview mode runs no drafts at all.
        if (coreGameManagers.GetSaveManager().PreviewMode)
        {
            yield break;
        }

        ElixirConfigurationData elixirConfigurationData = coreGameManagers.GetAllGameData().GetBalanceData().GetElixirConfigurationData();
        int numMixes = GetNumMixes(cardEffectState, coreGameManagers);

        // The hand is re-checked on every pass, so the outcome of one draft decides which branch
        // the next mix takes.
        for (int mixCount = 0; mixCount < numMixes; mixCount++)
        {
            int mixAmount = GetMixAmount(mixCount, cardEffectState, coreGameManagers.GetRelicManager());

            if (TryGetMixInProgress(coreGameManagers, elixirConfigurationData, out CardState mixInProgress))
            {
                yield return ShowUpgradeDraft(mixInProgress, mixAmount, elixirConfigurationData, coreGameManagers, sysManagers);
            }
            else if (coreGameManagers.GetCardManager().GetBelowHandSize())
            {
                yield return ShowCardDraft(new List<CardData>(), mixAmount, elixirConfigurationData, coreGameManagers, sysManagers);
            }
            else
            {
                coreGameManagers.GetCardManager().ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.HandFull);
            }
        }
    }

    /// <summary>
    /// Scans the hand in order and returns the first card whose data ID matches any configured
    /// elixir. If none matches, it returns false with a null card.
    /// </summary>
    private bool TryGetMixInProgress(ICoreGameManagers coreGameManagers, ElixirConfigurationData elixirConfigurationData, out CardState mixInProgress)
    {
        foreach (CardState cardInHand in coreGameManagers.GetCardManager().GetHand())
        {
            foreach (ElixirData elixir in elixirConfigurationData.Elixirs)
            {
                if (elixir.Elixir.GetID() == cardInHand.GetCardDataID())
                {
                    mixInProgress = cardInHand;
                    return true;
                }
            }
        }

        mixInProgress = null;
        return false;
    }

    private IEnumerator ShowCardDraft(List<CardData> selectedCards, int amount, ElixirConfigurationData configurationData, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        using (GenericPools.GetList(out List<CardData> possibleElixirs))
        {
            foreach (ElixirData elixir in configurationData.Elixirs)
            {
                possibleElixirs.Add(elixir.Elixir);
            }

            // The last selected elixir is dropped only when enough others remain. With 4 elixirs
            // and an amount of 3, it is removed and the other 3 are offered. With exactly 3
            // elixirs, all of them stay.
            if (possibleElixirs.Count > amount)
            {
                possibleElixirs.Remove(coreGameManagers.GetCombatManager().LastMixCardSelected);
            }

            List<CardData> chosenElixirs = new();
            // Draws without replacement, so no option repeats. Fewer than the amount are offered
            // when the pool runs out.
            while (possibleElixirs.Count > 0 && chosenElixirs.Count < amount)
            {
                CardData chosenCard = possibleElixirs.RandomElement(RngId.Battle);
                possibleElixirs.Remove(chosenCard);
                chosenElixirs.Add(chosenCard);
            }

            // Show the UI to let the player select which elixir they want
            bool draftFinished = false;
            ScreenManager screenManager = sysManagers.GetScreenManager();
            CombatManager combatManager = coreGameManagers.GetCombatManager();
            // The chosen cards are loaded behind a spinner first, and the elixir screen opens only
            // once loading completes.
            LoadingScreen.AddTask(new LoadAdditionalCards(chosenElixirs, false, LoadingScreen.DisplayStyle.Spinner, () =>
            {
                screenManager.SetScreenActive(ScreenName.Elixir, true, (screen) =>
                {
                    if (screen is ElixirDraftScreen upgradeScreen)
                    {
                        upgradeScreen.Setup(chosenElixirs, configurationData, configurationData.NewElixirText, (grantResult, cardData, upgrade) =>
                        {
                            // A new-elixir pick sets both the last card and the last upgrade on
                            // the combat manager. The card is what the exclusion above reads on
                            // the next draft.
                            combatManager.LastMixCardSelected = cardData;
                            combatManager.LastMixUpgradeSelected = upgrade;
                            draftFinished = true;
                        });
                    }
                });
            }));
            // Holds the coroutine until the player picks, so the next mix never starts while the
            // screen is open.
            yield return new WaitUntil(() => draftFinished);
        }
        yield return CoreUtil.WaitForSecondsOrBreak(coreGameManagers.GetAllGameData().GetBalanceData()
            .GetAnimationTimingData().mixDelayAfterEffect);
    }

    /// <summary>
    /// Offers upgrades for the elixir already in hand, drawn without replacement from the
    /// configuration's possible upgrades for that card's data, up to the amount. Unlike the
    /// new-elixir draft, it opens the screen directly and records only the chosen upgrade.
    /// </summary>
    private IEnumerator ShowUpgradeDraft(CardState elixirInProgress, int amount, ElixirConfigurationData configurationData, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        var elixirCardData = coreGameManagers.GetAllGameData().FindCardData(elixirInProgress.GetCardDataID());
        using (GenericPools.GetList(out List<CardUpgradeData> possibleUpgrades))
        {
            configurationData.GetPossibleUpgradesForElixir(elixirCardData, possibleUpgrades);

            // Pick upgrades to display
            List<CardUpgradeData> chosenUpgrades = new();
            while (possibleUpgrades.Count > 0 && chosenUpgrades.Count < amount)
            {
                CardUpgradeData upgrade = possibleUpgrades.RandomElement(RngId.Battle);
                chosenUpgrades.Add(upgrade);
                possibleUpgrades.Remove(upgrade);
            }

            // Show the UI to let the player select which upgrade they want
            bool draftFinished = false;
            ScreenManager screenManager = sysManagers.GetScreenManager();
            CardManager cardManager = coreGameManagers.GetCardManager();
            CombatManager combatManager = coreGameManagers.GetCombatManager();
            screenManager.SetScreenActive(ScreenName.Elixir, true, (screen) =>
            {
                if (screen is ElixirDraftScreen upgradeScreen)
                {
                    upgradeScreen.Setup(elixirInProgress, chosenUpgrades, configurationData, configurationData.UpgradeElixirText, (grantResult, cardData, upgrade) =>
                    {
                        combatManager.LastMixUpgradeSelected = upgrade;
                        draftFinished = true;
                    });
                }
            });
            yield return new WaitUntil(() => draftFinished);
        }
        yield return CoreUtil.WaitForSecondsOrBreak(coreGameManagers.GetAllGameData().GetBalanceData()
            .GetAnimationTimingData().mixDelayAfterEffect);
    }

    public int GetDynamicStrength(CardEffectState cardEffectState, RelicManager relicManager)
    {
        // Uses mixCount 0, so it reports the first mix's count, and relic overrides that apply to
        // additional mixes are not reflected.
        int mixAmount = GetMixAmount(0, cardEffectState, relicManager);
        return mixAmount;
    }

    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        return "CardEffectMix";
    }
}
