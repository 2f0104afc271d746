using TMPro;
using UnityEngine;

/// <summary>
/// The trial offered before a battle: the sin it adds and the reward for taking it on; or, before
/// the last boss, the relic the titan trial unlocks.
/// </summary>
public class TrialInfoUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI sinLabel;

	[SerializeField]
	private TextMeshProUGUI rewardLabel;

	public void Set(TrialData trialData, TrialInfo trialInfo)
	{
		sinLabel.SetTextSafe(trialData.Sin != null ? trialData.Sin.GetName() : string.Empty);
		GrantableRewardData reward = trialData.GetGrantableReward(trialInfo);
		rewardLabel.SetTextSafe(reward != null ? reward.name : string.Empty);
	}

	public void Set(RelicData unlockRelic, string rewardTitle)
	{
		sinLabel.SetTextSafe(rewardTitle);
		rewardLabel.SetTextSafe(unlockRelic != null ? unlockRelic.GetName() : string.Empty);
	}
}
