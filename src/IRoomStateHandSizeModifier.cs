/// <summary>
/// Room modifier that reports an integer hand size value.
/// </summary>
public interface IRoomStateHandSizeModifier : IRoomStateModifier
{
	int GetModifiedHandSize();
}
