/// <summary>
/// What caused a change to a character, passed along with damage so that listeners can tell the
/// sources apart.
/// </summary>
public sealed class CharacterEventData
{
	public enum Type
	{
		None,
		TrainUpgradeHealthPenalty,
		TrainUpgradeDamagePenalty
	}
}
