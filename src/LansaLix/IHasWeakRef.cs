/*
 * Types that implement this hand out a WeakRef typed to themselves.
 */
namespace LansaLix
{
	public interface IHasWeakRef<T> where T : class, IHasWeakRef<T>
	{
		WeakRef<T> GetWeakReference();
	}
}
