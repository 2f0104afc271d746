using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The trials a battle may offer; one is picked for each run.
/// </summary>
[CreateAssetMenu(fileName = "TrialDataList", menuName = "Hades/TrialDataList", order = 2216)]
public sealed class TrialDataList : GameData
{
	[SerializeField]
	private List<TrialData> trialDatas = new List<TrialData>();

	public IReadOnlyList<TrialData> GetTrialDatas()
	{
		return trialDatas;
	}
}
