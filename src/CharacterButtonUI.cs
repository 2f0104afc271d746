/*
 * Ties one logbook enemy entry to a button. Set stores the entry, renames the object and resets it
 * to undiscovered. SetIsDiscovered then picks what the label shows: the localized name, or a
 * placeholder. SetIsChosen marks the picked entry by switching the button between its activated
 * and enabled states.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// An enemy of the logbook's list, clicked to show its details; its object is named after the
/// enemy. An enemy not yet met shows no name.
/// </summary>
[RequireComponent(typeof(GameUISelectableButton))]
public class CharacterButtonUI : MonoBehaviour, IDataView<EnemyLogbookSortData.LogbookEnemyEntry>
{
	/// <summary>
	/// GetCurrentDisplayName shows this when the entry is undiscovered or has no character data.
	/// </summary>
	private const string UndiscoveredName = "???";

	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private ColorSwapper bgColorSwapper;

	public EnemyLogbookSortData.LogbookEnemyEntry CharacterEntry { get; private set; }

	public bool IsDiscovered { get; private set; }

	public List<bool> VariantsDiscovered { get; private set; } = new List<bool>();

	public GameUISelectableButton Button => GetComponent<GameUISelectableButton>();

	public ColorSwapper BgColorSwapper => bgColorSwapper;

	public void Set(EnemyLogbookSortData.LogbookEnemyEntry entry, int index)
	{
		CharacterEntry = entry;
		// A fresh list, so a button given a new entry keeps none of the variant flags it held
		// before.
		VariantsDiscovered = new List<bool>();
		name = entry.CharacterData != null ? entry.CharacterData.name : nameof(CharacterButtonUI);
		// Every entry starts hidden, and only a later SetIsDiscovered(true) shows its name.
		SetIsDiscovered(false);
	}

	public void Clear()
	{
		CharacterEntry = null;
		IsDiscovered = false;
		nameLabel.SetTextSafe(string.Empty);
	}

	public void SetIsDiscovered(bool discovered)
	{
		IsDiscovered = discovered;
		nameLabel.SetTextSafe(GetCurrentDisplayName());
	}

	public void SetVariantsDiscovered(List<bool> variantsDiscovered)
	{
		VariantsDiscovered = variantsDiscovered;
	}

	public string GetCurrentDisplayName()
	{
		// Both conditions must hold: a discovered entry with no character data still shows the
		// placeholder.
		return IsDiscovered && CharacterEntry?.CharacterData != null ? CharacterEntry.CharacterData.GetName() : UndiscoveredName;
	}

	public void SetIsChosen(bool chosen)
	{
		Button.SetState(chosen ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
	}
}
