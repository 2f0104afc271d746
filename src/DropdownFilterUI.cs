/*
 * Binds a dropdown to an OptionsFilter. SetUp fills the dropdown with the option labels and starts
 * on option 0, which means no filtering. Choosing an option writes its index to the filter,
 * updates the active visuals and dispatches FilterChangedSignal; Clear goes back to option 0.
 */
using LansaLix;
using LansaLix.Logging;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class DropdownFilterUI : FilterUI
{
    [SerializeField, AssertNotNull]
    private GameUISelectableDropdown dropdown;
    [SerializeField, AssertNotNull]
    private Image activeBase;
    [SerializeField]
    private Color defaultColor;
    [SerializeField]
    private Color activeColor;
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private TextMeshProUGUI labelActive;
    [SerializeField]
    private Material fontDefault;
    [SerializeField]
    private Material fontActive;
    [SerializeField]
    private Image arrowDefault;
    [SerializeField]
    private Image arrowActive;

    private OptionsFilter optionsFilter;

    /// <summary>
    /// Option 0 is the no-filter choice, and IsActive is true for any other index.
    /// </summary>
    private int NoOptionIndex => 0;

    public override bool IsActive => SelectedOption != NoOptionIndex;
    private int SelectedOption
    {
        // Reads 0 while no OptionsFilter has been stored.
        get => optionsFilter?.OptionIndex ?? NoOptionIndex;
        set
        {
            if (optionsFilter != null)
                optionsFilter.OptionIndex = value;
        }
    }

    public override IGameUIComponent GetDefaultGameUISelectable() => dropdown;

    /// <summary>
    /// Filter is assigned before the type check, so it stays set even when the error path returns
    /// without listeners or options.
    /// </summary>
    public void SetUp(Filter filter)
    {
        Filter = filter;
        optionsFilter = filter as OptionsFilter;

        if (optionsFilter == null)
        {
            Log.Error(LogGroups.Compendium,
                "DropdownFilterUI must be set up with an OptionsFilter.");
            return;
        }

        label.color = defaultColor;
        labelActive.color = activeColor;
        // Hook up the dropdown ui to the filter.
        dropdown.optionChosenSignal.AddListener(HandleOptionChosen);
        // Labels are added in GetOptions order, so a dropdown index equals OptionIndex.
        dropdown.SetOptions(optionsFilter.GetOptions().Select(o => o.label).ToList());
        SetOption(NoOptionIndex);
    }

    private void OnDestroy()
    {
        dropdown.optionChosenSignal.RemoveListener(HandleOptionChosen);
    }

    /// <summary>
    /// The index is stored before the dispatch, so listeners that read the filter see the new
    /// choice.
    /// </summary>
    private void HandleOptionChosen(int index, string value)
    {
        if (optionsFilter != null)
            optionsFilter.OptionIndex = index;

        RefreshColor();
        FilterChangedSignal.Dispatch();
    }

    public override bool ApplyScreenInput(
        CoreInputControlMapping mapping,
        IGameUIComponent triggeredUI,
        InputManager.Controls triggeredMappingID)
    {
        if (dropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    public override void Clear()
    {
        SetOption(NoOptionIndex);
        base.Clear();
    }

    /// <summary>
    /// Dispatches no signal, so the resets in SetUp and Clear do not notify listeners.
    /// </summary>
    private void SetOption(int option)
    {
        SelectedOption = option;
        dropdown.SetIndex(option);
        RefreshColor();
    }

    /// <summary>
    /// The active base and arrow show only while an option other than 0 is selected.
    /// </summary>
    private void RefreshColor()
    {
        activeBase.enabled = IsActive;
        dropdown.SetLabelActive(IsActive);

        arrowDefault.enabled = !IsActive;
        arrowActive.enabled = IsActive;
    }
}
