using System.Collections;

/// <summary>
/// A yield that doesn't wait: a runner steps into it as a nested routine, which ends at once.
/// </summary>
public sealed class BreakZeroFrame : IEnumerator
{
	public object Current => null;

	public bool MoveNext()
	{
		return false;
	}

	public void Reset()
	{
	}
}
