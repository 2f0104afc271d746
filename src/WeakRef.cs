using LansaLix;

/// <summary>
/// A reference that stops giving its target once the target is cleared or destroyed. An object that owns one
/// (IHasWeakRef) hands out the same instance to everyone and clears it when it is destroyed, so every holder
/// sees it go.
/// </summary>
public class WeakRef<T> where T : class, IHasWeakRef<T>
{
	private T target;

	public T Ref
	{
		get { return target.OrNull(); }
	}

	public void Set(T value)
	{
		target = value;
	}

	public void Clear()
	{
		target = null;
	}

	public static implicit operator WeakRef<T>(T value)
	{
		return value?.GetWeakReference();
	}
}
