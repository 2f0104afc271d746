// Stand-in for Async Await Support (AsyncAwaitUtil): awaiting engine frames; the game names only its namespace and awaits plain tasks.
namespace AsyncAwaitUtil
{
	public static class Awaiters
	{
	}
}
