/*
 * Each activation closes both sections and reopens the checklist, so the screen starts on that
 * tab. OpenSection is the one place that swaps sections and updates the tab buttons. Input goes
 * first to the two tab buttons, then to the open section, and last to the close controls.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// The logbook: a checklist of the player's progress and the enemies met, one section open at a
/// time, chosen by its tab button. It can also play the checklist changes a run brought.
/// </summary>
public class CompendiumScreen : UIScreen
{
	[SerializeField]
	private CompendiumSectionChecklist checklistSection;

	[SerializeField]
	private CompendiumSectionEnemies enemiesSection;

	[SerializeField]
	private GameUISelectableButton checklistButton;

	[SerializeField]
	private GameUISelectableButton enemiesButton;

	[SerializeField]
	private GameUISelectableButton closeButton;

	private CompendiumSection openSection;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Compendium;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Hidden;
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);
		checklistSection.Close();
		enemiesSection.Close();
		// Cleared after both sections close, so OpenSection's same-section check does not skip
		// reopening the checklist.
		openSection = null;
		if (active)
		{
			OpenSection(checklistSection);
		}
	}

	/// <summary>
	/// Opens the checklist and plays the given changes on it.
	/// </summary>
	public void ShowChecklistChanges(List<ChecklistChangeData> changes)
	{
		OpenSection(checklistSection);
		checklistSection.SetChanges(changes);
		StartCoroutine(checklistSection.AnimateChangesCoroutine());
	}

	private void OpenSection(CompendiumSection section)
	{
		// Choosing the section that is already open does nothing, so pressing a tab again does not
		// close and reopen it.
		if (openSection == section)
		{
			return;
		}
		openSection?.Close();
		openSection = section;
		// Tells the section whether a gameplay screen is active; the section's first Open also
		// initializes it.
		section.Open(screenManager.IsGameplayScreenActive());
		checklistButton.SetState(section == checklistSection ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
		enemiesButton.SetState(section == enemiesSection ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// Falls back to the close button when no section is open or the open section offers no
		// default.
		return openSection?.GetDefaultGameUISelectable() ?? closeButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (checklistButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			OpenSection(checklistSection);
			return true;
		}
		if (enemiesButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			OpenSection(enemiesSection);
			return true;
		}
		// The open section receives input only after both tab buttons have declined it.
		if (openSection != null && openSection.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) || InputHelper.IsCloseInput(triggeredMappingID))
		{
			// When the screen is open over the main menu, closing goes through ReturnToMainMenu
			// instead of Close.
			if (screenManager.GetScreenActive(ScreenName.MainMenu))
			{
				screenManager.ReturnToMainMenu();
			}
			else
			{
				Close();
			}
			return true;
		}
		return false;
	}
}
