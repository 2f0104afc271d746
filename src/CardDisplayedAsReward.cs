/// <summary>
/// A card shown on the reward screen.
/// </summary>
public class CardDisplayedAsReward : IRewardDisplayable
{
	/// <summary>
	/// Set once in the constructor. GetDisplayTitle reads the title from it on every call.
	/// </summary>
	private readonly CardState cardState;

	/// <summary>
	/// These properties start as false and null and are settable after construction.
	/// </summary>
	public bool CanBeSkipped { get; set; }

	public string CollectButtonLabelOverride { get; set; }

	public string SkipButtonLabelKeyOverride { get; set; }

	public CardDisplayedAsReward(CardState cardState)
	{
		this.cardState = cardState;
	}

	public CardState GetCardState()
	{
		return cardState;
	}

	public string GetDisplayTitle()
	{
		return cardState.GetTitle();
	}
}
