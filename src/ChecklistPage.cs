/*
 * Builds one clan section per class in the balance data, passes a run's checklist changes to every
 * section, then plays them section after section in list order. HasChanges records whether any
 * section took a change, and it is cleared once the animation has run through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// A page of the logbook's checklist: one section per clan, laid out under the page as copies of
/// its first section.
/// </summary>
public class ChecklistPage : MonoBehaviour
{
	[SerializeField]
	private ClanChecklistSection firstClanSection;

	private List<ClanChecklistSection> clanSections = new List<ClanChecklistSection>();

	public bool HasChanges { get; private set; }

	public void Initialize(SaveManager saveManager)
	{
		List<ClassData> classDatas = new List<ClassData>(saveManager.GetBalanceData().GetClassDatas());
		// Until Initialize runs, the section list is empty and GetDefaultGameUISelectable returns
		// null.
		clanSections = GameObjectUtil.PopulateViewList<ClassData, ClanChecklistSection, SaveManager>(this, classDatas, saveManager);
	}

	public void Toggle(bool on)
	{
		gameObject.SetActive(on);
	}

	public IGameUIComponent GetDefaultGameUISelectable()
	{
		return clanSections.Count > 0 ? clanSections[0].GetDefaultGameUISelectable() : null;
	}

	public void ApplyChanges(IReadOnlyList<ChecklistChangeData> changes)
	{
		foreach (ClanChecklistSection section in clanSections)
		{
			// The |= keeps HasChanges true once any section reports a change, so a later call that
			// matches nothing does not clear it.
			HasChanges |= section.SetChangeData(changes);
		}
	}

	public IEnumerator AnimateChangesCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		foreach (ClanChecklistSection section in clanSections)
		{
			yield return section.AnimateChangeCoroutine(timing, changeAppliedCallback);
		}
		HasChanges = false;
	}
}
