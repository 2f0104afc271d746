/// <summary>
/// Room modifier that reports an integer buff value.
/// </summary>
public interface IRoomStateBuffModifier : IRoomStateModifier
{
	int GetModifiedBuff();
}
