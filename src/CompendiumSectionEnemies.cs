/*
 * Builds the enemy page of the compendium. On initialization it drops entries hidden from the
 * logbook, queues a loading-screen task for base and variant character data, and creates one
 * button per remaining entry, marked discovered when the base or any variant is in the metagame
 * save. Selecting a button sends that entry, or one of its variants, to the details panel,
 * together with stat bonuses summed from covenant relic effects up to the chosen rank. The search
 * filter hides buttons, and the covenant dropdown re-runs selection with the new rank.
 * ApplyScreenInput routes input to character buttons, filters, variant tabs and a controller
 * shortcut, in that order.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Loading;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed class CompendiumSectionEnemies : CompendiumSection
{
    /// <summary>
    /// Each value doubles as an index into variantButtons and variantButtonColorSwappers, so casts
    /// between int and this enum rely on those lists lining up with these values.
    /// </summary>
    private enum VariantButtonType
    {
        Variant1 = 0,
        Variant2 = 1,
        Variant3 = 2
    }
    [SerializeField, AssertNotNull]
    private LayoutGroup enemiesContainer;
    [SerializeField, AssertNotNull]
    private CompendiumEnemyDetailsUI characterDataUI;
    /// <summary>
    /// Replaced in InitializeImpl by the views built from the enemy entries. It stays empty if
    /// initialization returns early, and Open then selects nothing.
    /// </summary>
    private List<CharacterButtonUI> characterButtons = new List<CharacterButtonUI>();
    [SerializeField, AssertNotNull]
    private SearchFilterUI searchFilterUI;
    [SerializeField, AssertNotNull]
    private DropdownFilterUI covenantRankFilterUI;
    [SerializeField, AssertNotNull]
    private EnemyLogbookSortData enemyLogbookSortData;
    [SerializeField, AssertNotNull]
    private List<CovenantData> covenantData = new List<CovenantData>();
    [SerializeField, AssertNotNull]
    private GameObject variantButtonRoot;
    [SerializeField, AssertNotNull]
    private List<GameUISelectableButton> variantButtons = new List<GameUISelectableButton>();
    [SerializeField, AssertNotNull]
    private List<ColorSwapper> variantButtonColorSwappers = new List<ColorSwapper>();
    [SerializeField, AssertNotNull]
    private GameObject buttonHintRoot;
    /// <summary>
    /// Kept across opens so Open and the covenant filter can show the same enemy again. It is set
    /// only when SelectButton gets as far as filling the details panel.
    /// </summary>
    private CharacterButtonUI lastSelectedCharacterButtonUI;
    /// <summary>
    /// SelectButton checks this to decide whether the previous variant tab can be kept when moving
    /// to another enemy with variants.
    /// </summary>
    private GameUISelectableButton lastSelectedVariantButton;
    /// <summary>
    /// The variant tab currently shown. ApplyScreenInput ignores clicks on this tab and starts from
    /// it when cycling with the controller shortcut.
    /// </summary>
    private VariantButtonType selectedTab;
    /// <summary>
    /// Holds one list per covenant whose effects are non-null, in covenantData order.
    /// GetAdditionalStat reads entries 1 through covenantRankIndex.
    /// </summary>
    private readonly List<List<RelicEffectData>> relicEffectsDataLists = new List<List<RelicEffectData>>();
    /// <summary>
    /// True while the shown enemy has multiple variants, and the controller variant-switch shortcut
    /// only works while it is set.
    /// </summary>
    private bool variantsEnabled;
    /// <summary>
    /// Number of variant buttons made visible for the current enemy. It is the modulus used when
    /// cycling through variants.
    /// </summary>
    private int activeVariantCount;
    // Keep track of the amount of variants discovered so we can fade out the variant toggle hint when there is only one possible variant.
    private int discoveredVariantCount;
    /// <summary>
    /// Selected entry of the covenant dropdown, where 0 means no rank. Only
    /// HandleCovenantFilterChanged sets it.
    /// </summary>
    private int covenantRankIndex;

    /// <summary>
    /// Removes the handlers added in InitializeImpl so the filter signals keep no reference to this
    /// destroyed section.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        searchFilterUI.FilterChangedSignal.RemoveListener(HandleFilterChanged);
        covenantRankFilterUI.FilterChangedSignal.RemoveListener(HandleCovenantFilterChanged);
    }

    /// <summary>
    /// Returns before any setup if a manager or the save is missing, which leaves no listeners
    /// attached and no buttons built.
    /// </summary>
    protected override void InitializeImpl()
    {
        if (saveManager == null) return;
        if (assetLoadingManager == null) return;
        if (metagameSave == null) return;

        // Set up the search filter
        searchFilterUI.SetUp(new SearchFilter());
        searchFilterUI.FilterChangedSignal.AddListener(HandleFilterChanged);

        // Set up the covenant filter
        covenantRankFilterUI.SetUp(new CovenantRankFilter());
        covenantRankFilterUI.FilterChangedSignal.AddListener(HandleCovenantFilterChanged);

        // The pooled list is handed back when the using scope ends. Hidden entries are removed
        // from it below before buttons are built.
        using var enemyEntriesPool = GenericPools.GetList(out List<EnemyLogbookSortData.LogbookEnemyEntry> enemyEntries, enemyLogbookSortData.EnemyCharacterDatas);

        // Walks backwards so each RemoveAt shifts only entries that were already checked.
        for (int i = enemyEntries.Count - 1; i >= 0; i--)
        {
            if (enemyEntries[i].CharacterData.GetHideInLogbook())
            {
                // Don't show enemies that are set to hide in the logbook.
                enemyEntries.RemoveAt(i);
            }
        }

        List<CharacterData> characterVariants = enemyLogbookSortData.GetAllVariantCharacterDatas();

        // Gather character data so we can load them in so their unique properties (such as Card Feed Data) is ready for use here.
        // Also list enemies in list for Addressables
        using var _2 = GenericPools.GetList(out List<CharacterData> characterDatas);
        // Capacity is set first so the AddRange of every entry does not regrow the pooled list.
        characterDatas.Capacity = enemyEntries.Count;
        characterDatas.AddRange(enemyEntries.Select(entry => entry.CharacterData));

        // A separate list with the base characters followed by all variants goes to the loading
        // task, because the pooled list is given back when this method ends.
        var allCharacterDatasList = new List<CharacterData>(characterDatas);
        allCharacterDatasList.AddRange(characterVariants);
        LoadingScreen.AddTask(new LoadCharactersForCompendium(allCharacterDatasList, LoadingScreen.DisplayStyle.FullScreen));

        // Creates one CharacterButtonUI per remaining entry, in the same order as enemyEntries.
        characterButtons = GameObjectUtil.PopulateViewList<EnemyLogbookSortData.LogbookEnemyEntry, CharacterButtonUI>(enemiesContainer, enemyEntries);

        // Find and assign the character entries
        foreach (CharacterButtonUI characterButtonUI in characterButtons)
        {
            CharacterData cd = characterButtonUI.CharacterEntry?.CharacterData;
            if (cd != null)
            {
                // A base character counts as discovered if its own ID is in the save, and the
                // variant loop below can also set it. Example: base undiscovered with variants
                // found as [false, true] gives isDiscovered true and VariantsDiscovered [false,
                // true].
                bool isDiscovered = metagameSave.TryGetDiscoveredCharacterData(cd.GetID(), out _);
                // Other variants also count as discovered for the base character button.
                List<CharacterData> variants = characterButtonUI.CharacterEntry?.VariantCharacterDatas; 
                if (variants != null && variants.Count > 0)
                {
                    List<bool> variantsDiscovered = new List<bool>(variants.Count);
                    for (int i = 0; i < variants.Count; i++)
                    {
                        bool found = metagameSave.TryGetDiscoveredCharacterData(variants[i].GetID(), out _);
                        variantsDiscovered.Add(found);
                        if (found)
                        {
                            isDiscovered = true;
                        }
                    }
                    // Stored per button so SelectButton can enable variant tabs by index, only for
                    // discovered variants.
                    characterButtonUI.SetVariantsDiscovered(variantsDiscovered);
                }
                characterButtonUI.SetIsDiscovered(isDiscovered);
            }
        }

        // Gather display names for character buttons we want to rename since they partially repeat
        IEnumerable<CharacterButtonUI> characterButtonUIs = characterButtons.Where(x => x.IsDiscovered)
            .GroupBy(x => x.GetCurrentDisplayName())
            // Get groups with repeating display names
            .Where(g => g.Count() > 1)
            .SelectMany(g => g);

        characterButtonUIs.Select(x => x.GetCurrentDisplayName()).ToList();

        // If any Covenant is present, check the active Relic effects
        if (covenantData.Count > 0)
        {
            // The relic lists are built only when covenants exist; with none, the list stays
            // empty.
            InitRelicEffectsLists();
        }
    }

    /// <summary>
    /// Marks only the given button as chosen, then fills the details panel. selectCharacterButton
    /// moves input focus to the button, and selectFirstVariantButton forces the first discovered
    /// variant tab instead of keeping the previous one. If the entry or a manager is missing, the
    /// panel is cleared and the last selection stays as it was.
    /// </summary>
    private void SelectButton(CharacterButtonUI button, bool selectCharacterButton = true, bool selectFirstVariantButton = true)
    {
        foreach (CharacterButtonUI pcbu in characterButtons)
        {
            bool isChosen = pcbu == button;
            pcbu.SetIsChosen(isChosen);
        }

        AllGameManagers agm = AllGameManagers.Instance;
        if (button.CharacterEntry != null && compendiumScreen != null && agm != null)
        {
            lastSelectedCharacterButtonUI = button;
            if (selectCharacterButton)
            {
                // Manually select the button so that we can preserve the currently selected button as long as we haven't changed the button selection
                InputManager.Inst.SelectGameUIComponent(lastSelectedCharacterButtonUI.Button, true, false);
            }

            // If a covenant rank is selected, gather the max HP decrease from all relic effects present
            int maxHealthDecrease = covenantRankIndex != 0 ? GetAdditionalMaxHealth(lastSelectedCharacterButtonUI) : 0;
            // Both sums are computed once here and passed to whichever variant or base view is
            // shown. Rank 0 skips the relic lookup.
            int attackDecrease = covenantRankIndex != 0 ? GetAdditionalAttack(lastSelectedCharacterButtonUI) : 0;

            if (button.CharacterEntry.HasMultipleVariants)
            {
                variantButtonRoot.SetActive(true);
                activeVariantCount = 0;
                discoveredVariantCount = 0;
                // Each variant button is shown if the entry has a variant at that index, and is
                // interactable and recolored only if that variant is discovered. Example: 3
                // buttons and 2 variants discovered as [true, false] give activeVariantCount 2 and
                // discoveredVariantCount 1.
                for (int i = 0; i < variantButtons.Count; i++)
                {
                    bool valid = i < button.CharacterEntry.VariantCharacterDatas.Count;
                    variantButtons[i].gameObject.SetActive(valid);
                    bool discovered = valid && button.VariantsDiscovered.Count > i && button.VariantsDiscovered[i];
                    variantButtons[i].interactable = discovered;
                    variantButtonColorSwappers[i].SetAlternativeColor(discovered);
                    if (valid)
                    {
                        activeVariantCount++;
                    }
                    if (discovered)
                    {
                        discoveredVariantCount++;
                    }
                }

                variantsEnabled = true;
                // The previous tab is kept only when the caller asks not to reset and that tab's
                // button is interactable for this enemy. RefreshSelectedVariant then shows the
                // variant at index selectedTab; in every other case the first interactable tab is
                // used.
                if (selectFirstVariantButton || lastSelectedVariantButton == null)
                {
                    // Choose the first interactable variant button.
                    SelectFirstVariantButton(button, maxHealthDecrease, attackDecrease);
                }
                else if (lastSelectedVariantButton != null && lastSelectedVariantButton.interactable)
                {
                    // Else, use the prior variant page if it exists for the next enemy
                    RefreshSelectedVariant((int)selectedTab, button, maxHealthDecrease, attackDecrease);
                    RefreshVariantButtons(lastSelectedVariantButton, selectedTab);
                }
                else
                {
                    // Else, select the first discovered variant
                    SelectFirstVariantButton(button, maxHealthDecrease, attackDecrease);
                }
                // The hint appears only with at least two discovered variants, the same condition
                // the controller shortcut in ApplyScreenInput checks.
                if (discoveredVariantCount < 2)
                {
                    buttonHintRoot.SetActive(false);
                }
                else
                {
                    buttonHintRoot.SetActive(true);
                }
            }
            else
            {
                // For an enemy without variants, the base entry is shown with null variant data.
                // The last argument is covenantData[4] once covenantRankIndex reaches 4, and null
                // below that.
                characterDataUI.Set(enemyLogbookSortData, button.CharacterEntry, button.IsDiscovered, compendiumScreen, agm, null, maxHealthDecrease, attackDecrease, covenantRankIndex < 4 ? null : covenantData[4]);
                variantButtonRoot.SetActive(false);
                foreach (GameUISelectableButton variantButton in variantButtons)
                {
                    variantButton.gameObject.SetActive(false);
                }
                variantsEnabled = false;
                activeVariantCount = 0;
            }
        }
        else
        {
            characterDataUI.Clear();
        }
    }

    /// <summary>
    /// Reselects the previous enemy, else the first discovered one, else the first button. With the
    /// default flags this also moves focus and resets to the first discovered variant.
    /// </summary>
    public override void Open(bool openedFromGameplay)
    {
        base.Open(openedFromGameplay);

        if (characterButtons.Count > 0)
        {
            SelectButton(lastSelectedCharacterButtonUI ?? GetFirstDiscoveredCharacterButtonUI() ?? characterButtons[0]);
        }
    }

    /// <summary>
    /// Shows a button only if the search filter accepts its character for its discovery state.
    /// Buttons with no entry stay visible, as do all buttons when there is no filter.
    /// </summary>
    private void HandleFilterChanged()
    {
        if (saveManager == null) return;
        foreach (CharacterButtonUI button in characterButtons)
        {
            bool hide = false;
            if (searchFilterUI.Filter != null && button.CharacterEntry != null &&
                !searchFilterUI.Filter.FilterCharacterData(button.CharacterEntry.CharacterData, button.IsDiscovered, saveManager))
            {
                hide = true;
            }
            button.gameObject.SetActive(!hide);
        }

        // Set the background highlight
        List<CharacterButtonUI> visibleButtons = characterButtons.Where(x => x.gameObject.activeSelf).ToList();
        // Alternates the background by position among visible buttons only, so striping stays even
        // after rows are hidden. The first, third and later odd-numbered visible rows get the
        // alternative color.
        foreach (CharacterButtonUI button in visibleButtons)
        {
            button.BgColorSwapper.SetAlternativeColor(visibleButtons.IndexOf(button) % 2 == 0);
        }
    }

    /// <summary>
    /// Reads the chosen index, falling back to 0 if the filter is not a CovenantRankFilter. It then
    /// re-runs SelectButton without moving focus or resetting the variant tab, so only the stat
    /// bonuses change.
    /// </summary>
    private void HandleCovenantFilterChanged()
    {
        CovenantRankFilter filter = covenantRankFilterUI.Filter as CovenantRankFilter;
        covenantRankIndex = filter?.GetSelectedIndex() ?? 0;

        if (lastSelectedCharacterButtonUI == null) return;

        SelectButton(lastSelectedCharacterButtonUI, false, false);
    }

    /// <summary>
    /// Scans in button order and returns null when nothing is discovered, so Open falls through to
    /// the first button.
    /// </summary>
    private CharacterButtonUI GetFirstDiscoveredCharacterButtonUI()
    {
        foreach (CharacterButtonUI button in characterButtons)
        {
            if (button.IsDiscovered)
            {
                return button;
            }
        }

        return null;
    }

    /// <summary>
    /// Shows and records the lowest-index interactable tab. If no tab is interactable, nothing is
    /// shown or recorded.
    /// </summary>
    private void SelectFirstVariantButton(CharacterButtonUI button, int addHealth, int addAttack)
    {
        for (int i = 0; i < variantButtons.Count; i++)
        {
            if (variantButtons[i].interactable)
            {
                RefreshSelectedVariant(i, button, addHealth, addAttack);
                RefreshVariantButtons(variantButtons[i], (VariantButtonType)i);
                lastSelectedVariantButton = variantButtons[i];
                return;
            }
        }
    }
    /// <summary>
    /// Records the tab, resets every tab to Enabled, then marks this one Activated. The reset must
    /// come first or it would overwrite the activated state.
    /// </summary>
    private void RefreshVariantButtons(GameUISelectableButton button, VariantButtonType variantButtonType)
    {
        selectedTab = variantButtonType;
        foreach (GameUISelectableButton other in variantButtons)
        {
            other.SetState(GameUISelectableButton.State.Enabled);
        }
        // Disable this button once clicked for an interactive feel
        button.SetState(GameUISelectableButton.State.Activated);
    }

    /// <summary>
    /// index picks the entry in VariantCharacterDatas. The method does nothing if the entry, the
    /// screen or the manager instance is missing.
    /// </summary>
    private void RefreshSelectedVariant(int index, CharacterButtonUI button, int addHealth, int addAttack)
    {
        AllGameManagers agm = AllGameManagers.Instance;
        if (button.CharacterEntry != null && compendiumScreen != null && agm != null)
        {
            CharacterData characterData = button.CharacterEntry.VariantCharacterDatas[index];
            characterDataUI.Set(enemyLogbookSortData, button.CharacterEntry, button.IsDiscovered, compendiumScreen, agm, characterData, addHealth, addAttack, covenantRankIndex < 4 ? null : covenantData[4]);
        }
    }

    // Create lists of active Relics to stack up their effects as the filter options change.
    private void InitRelicEffectsLists()
    {
        // Clears the previously added Relics
        relicEffectsDataLists.Clear();
        // Iterate through all possible Relics and add them into a list per healthlessness level into the lists if they exist
        foreach (CovenantData covenant in covenantData)
        {
            List<RelicEffectData> effects = covenant.GetEffects();
            if (effects != null)
            {
                relicEffectsDataLists.Add(effects);
            }
        }
    }

    /// <summary>
    /// Passes the max-health effect class name to GetAdditionalStat.
    /// </summary>
    private int GetAdditionalMaxHealth(CharacterButtonUI button)
    {
        return GetAdditionalStat(button, "RelicEffectModifyCharacterMaxHealth");
    }

    /// <summary>
    /// Passes the attack-damage effect class name to GetAdditionalStat.
    /// </summary>
    private int GetAdditionalAttack(CharacterButtonUI button)
    {
        return GetAdditionalStat(button, "RelicEffectModifyCharacterAttackDamage");
    }

    /// <summary>
    /// Sums GetParamInt over every effect in relic lists 1 through covenantRankIndex whose class
    /// name equals effectType and whose character subtype the selected enemy has. Example: at rank
    /// 2, a +5 effect in list 1 and a +3 effect in list 2, both for a matching subtype, return 8;
    /// an enemy without that subtype gets 0.
    /// </summary>
    private int GetAdditionalStat(CharacterButtonUI button, string effectType)
    {
        int additionalStat = 0;

        // If no covenant rank is selected, return 0 (Even if there are no covenants, index 0 is the none option)
        if (covenantRankIndex == 0) return additionalStat;

        // Iterate through rank filters. If covenant rank 16 is selected, all effects prior to and including that filter are accounted for.
        for (int i = 1; i < covenantRankIndex + 1; i++)
        {
            foreach (RelicEffectData relicEffect in relicEffectsDataLists[i])
            {
                if (relicEffect.GetEffectClassOrStateName() == effectType) // The type of stat we want
                {
                    SubtypeData subtypeData = relicEffect.GetParamCharacterSubtype();
                    // Only get this modification if the selected enemy has the subtype affected
                    // Relics can add no modifications if the character has no subtypes set
                    if (subtypeData != null && button.CharacterEntry != null && button.CharacterEntry.CharacterData.GetSubtypes().Contains(subtypeData))
                    {
                        // Add result to the total that is directly applied to the character's health
                        additionalStat += relicEffect.GetParamInt();
                    }
                }
            }
        }
        return additionalStat;
    }

    /// <summary>
    /// Tries character buttons, the search filter, the covenant dropdown, the variant tabs and then
    /// the controller variant shortcut, returning true at the first one that handles the input. A
    /// character button picked here keeps the current variant tab if it is still interactable.
    /// </summary>
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        foreach (CharacterButtonUI button in characterButtons)
        {
            if (button.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
            {
                SelectButton(button, true, false);
                return true;
            }
        }

        if (searchFilterUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (covenantRankFilterUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (triggeredUI != null)
        {
            for (int i = 0; i < variantButtons.Count; ++i)
            {
                // A click on the tab already shown, or with no selected enemy, falls through
                // unhandled.
                if (variantButtons[i].TryTrigger(mapping, triggeredUI, triggeredMappingID) && selectedTab != (VariantButtonType)i && lastSelectedCharacterButtonUI != null)
                {
                    int maxHealthDecrease = covenantRankIndex != 0 ? GetAdditionalMaxHealth(lastSelectedCharacterButtonUI) : 0;
                    int attackDecrease = covenantRankIndex != 0 ? GetAdditionalAttack(lastSelectedCharacterButtonUI) : 0;
                    RefreshSelectedVariant(i, lastSelectedCharacterButtonUI, maxHealthDecrease, attackDecrease);
                    RefreshVariantButtons(variantButtons[i], (VariantButtonType)i);
                    lastSelectedVariantButton = variantButtons[i];
                    return true;
                }
            }
        }

        // Controller shortcuts
        if (triggeredMappingID == InputManager.Controls.AccessHud && variantsEnabled && lastSelectedCharacterButtonUI != null && discoveredVariantCount > 1)
        {
            int maxHealthDecrease = covenantRankIndex != 0 ? GetAdditionalMaxHealth(lastSelectedCharacterButtonUI) : 0;
            int attackDecrease = covenantRankIndex != 0 ? GetAdditionalAttack(lastSelectedCharacterButtonUI) : 0;
            // Switch Variant
            SoundManager.PlaySfxSignal.Dispatch("UI_Click");
            // Find next interactable variant
            int newVariantIndex = ((int)selectedTab + 1) % activeVariantCount;
            while (!variantButtons[newVariantIndex].interactable)
            {
                newVariantIndex = (newVariantIndex + 1) % activeVariantCount;
                if (newVariantIndex == (int)selectedTab)
                {
                    break;
                }
            }
            RefreshSelectedVariant(newVariantIndex, lastSelectedCharacterButtonUI, maxHealthDecrease, attackDecrease);
            RefreshVariantButtons(variantButtons[newVariantIndex], (VariantButtonType)newVariantIndex);
            lastSelectedVariantButton = variantButtons[newVariantIndex];
            return true;
        }

        return false;
    }
}
