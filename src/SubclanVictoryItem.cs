using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A clan's best victory with another clan as its allies: the highest covenant won at, for each
/// champion. A staged victory shows once it is animated.
/// </summary>
public class SubclanVictoryItem : MonoBehaviour, IDataView<SubclanVictoryItem.Data>
{
	public class Data
	{
		public ClassData mainClassData;
		public ClassData subClassData;
		public MetagameSaveData metagameSave;

		public Data(ClassData mainClassData, ClassData subClassData, MetagameSaveData metagameSave)
		{
			this.mainClassData = mainClassData;
			this.subClassData = subClassData;
			this.metagameSave = metagameSave;
		}

		public int GetHighestAscensionLevel(int championIndex)
		{
			MetagameSaveData.ClassCombinationWinData winData = metagameSave.GetClassCombinationWinAscensionLevel(mainClassData.GetID(), subClassData.GetID(), championIndex);
			return winData != null ? winData.highestAscensionLevel : -1;
		}
	}

	private const int NumChampions = 2;

	[SerializeField]
	private TextMeshProUGUI victoryLabel;

	[NonSerialized]
	public Data data;

	private readonly int[] shownLevels = new int[NumChampions];
	private ChecklistChangeData pendingChange;

	public void Set(Data setData, int index)
	{
		data = setData;
		pendingChange = null;
		for (int i = 0; i < NumChampions; i++)
		{
			shownLevels[i] = setData.GetHighestAscensionLevel(i);
		}
		Show();
	}

	public void Clear()
	{
		data = null;
		pendingChange = null;
		victoryLabel.SetTextSafe(string.Empty);
	}

	public bool ShowingMaxLevelVictory(int championIndex)
	{
		return championIndex < NumChampions && shownLevels[championIndex] >= MetagameSaveData.MAX_ASCENSION_LEVEL;
	}

	/// <summary>
	/// Takes the change if it is a victory with this item's clans; the old level shows until the
	/// change is animated.
	/// </summary>
	public bool TrySetChangeData(ChecklistChangeData change)
	{
		if (data == null || change.subClassId != data.subClassData.GetID() || change.level < 0 || change.level >= NumChampions)
		{
			return false;
		}
		pendingChange = change;
		shownLevels[change.level] = change.oldValue;
		Show();
		return true;
	}

	public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		if (pendingChange == null)
		{
			yield break;
		}
		shownLevels[pendingChange.level] = Mathf.Max(shownLevels[pendingChange.level], pendingChange.newValue);
		pendingChange = null;
		Show();
		changeAppliedCallback?.Invoke(transform.position);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}

	private void Show()
	{
		name = data.subClassData.name;
		victoryLabel.SetTextSafe($"{data.subClassData.GetTitle()} {string.Join("/", shownLevels)}");
	}
}
