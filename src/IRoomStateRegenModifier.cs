/// <summary>
/// Room modifier that reports an integer regen value.
/// </summary>
public interface IRoomStateRegenModifier : IRoomStateModifier
{
	int GetModifiedRegen();
}
