/// <summary>
/// A status effect a unit carries at one moment: its state and its stack count.
/// </summary>
public sealed class StatusEffectStateData
{
	public StatusEffectState State { get; }

	public int Count { get; }

	public StatusEffectStateData(StatusEffectState state, int count)
	{
		State = state;
		Count = count;
	}
}
