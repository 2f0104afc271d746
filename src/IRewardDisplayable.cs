/// <summary>
/// Something the reward screen shows for the player to collect or skip.
/// </summary>
public interface IRewardDisplayable
{
	bool CanBeSkipped { get; set; }

	string CollectButtonLabelOverride { get; set; }

	string SkipButtonLabelKeyOverride { get; set; }

	string GetDisplayTitle();
}
