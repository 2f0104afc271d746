/// <summary>
/// Callbacks that mark a campaign activity as started, completed, abandoned or failed, plus one
/// that resets all activities.
/// </summary>
public interface IActivityState
{
	void TriggerPlayCampaignSetActivityStarted();

	void TriggerPlayCampaignSetActivityComplete();

	void TriggerPlayCampaignSetActivityAbandoned();

	void TriggerPlayCampaignSetActivityFailed();

	void TriggerResetAllActivities();
}
