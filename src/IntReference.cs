/// <summary>
/// An int passed by reference, so that a callee can hand a value back to a coroutine.
/// </summary>
public sealed class IntReference
{
	public int Value;

	public IntReference(int value)
	{
		Value = value;
	}
}
