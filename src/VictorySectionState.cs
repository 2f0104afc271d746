/// <summary>
/// Three states of a victory section, starting at NotReached.
/// </summary>
public enum VictorySectionState
{
	NotReached,
	TrueFinalBoss,
	Victory
}
