using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The logbook's search: the text the player searched for, and a button that clears it. There is
/// no text field to type in here.
/// </summary>
public class SearchFilterUI : FilterUI
{
	[SerializeField]
	private TextMeshProUGUI searchLabel;

	[SerializeField]
	private GameUISelectableButton clearButton;

	private SearchFilter searchFilter;

	public override bool IsActive => searchFilter != null && !string.IsNullOrWhiteSpace(searchFilter.SearchString);

	public void SetUp(SearchFilter filter)
	{
		Filter = filter;
		searchFilter = filter;
		searchLabel.SetTextSafe(filter.SearchString);
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return clearButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!clearButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			return false;
		}
		Clear();
		return true;
	}

	public override void Clear()
	{
		if (searchFilter != null)
		{
			searchFilter.SearchString = string.Empty;
		}
		searchLabel.SetTextSafe(string.Empty);
		base.Clear();
	}
}
