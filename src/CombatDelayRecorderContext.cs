using System;

/// <summary>
/// One recording of the combat delays, open from its creation until it is disposed.
/// </summary>
public sealed class CombatDelayRecorderContext : IDisposable
{
	private readonly CombatDelayRecorders recorders;

	public float Delay { get; set; }

	public CombatDelayRecorderContext(CombatDelayRecorders recorders)
	{
		this.recorders = recorders;
		recorders.Open(this);
	}

	public void Dispose()
	{
		recorders.Close(this);
	}
}
