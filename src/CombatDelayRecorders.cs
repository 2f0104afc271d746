using System.Collections.Generic;

/// <summary>
/// Adds up the pauses that combat steps ask for, into every recording that is open, so a step
/// knows how much time its nested steps spent waiting.
/// </summary>
public sealed class CombatDelayRecorders
{
	private readonly List<CombatDelayRecorderContext> openContexts = new List<CombatDelayRecorderContext>();

	public void AddDelay(float seconds)
	{
		foreach (CombatDelayRecorderContext context in openContexts)
		{
			context.Delay += seconds;
		}
	}

	public void Open(CombatDelayRecorderContext context)
	{
		openContexts.Add(context);
	}

	public void Close(CombatDelayRecorderContext context)
	{
		openContexts.Remove(context);
	}
}
