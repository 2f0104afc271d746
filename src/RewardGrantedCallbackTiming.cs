/// <summary>
/// When a reward screen reports the grant: as soon as the player picks an item, or only once the
/// whole interaction has closed.
/// </summary>
public enum RewardGrantedCallbackTiming
{
	OnInteractionComplete,
	OnItemChosen
}
