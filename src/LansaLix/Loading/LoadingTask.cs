using System.Collections;

namespace LansaLix.Loading
{
	/// <summary>
	/// A piece of work for LoadingScreen's queue: Run is the routine the loading screen runs, after the tasks
	/// added before it, while showing its display style.
	/// </summary>
	public abstract class LoadingTask
	{
		protected LoadingTask(LoadingScreen.DisplayStyle displayStyle)
		{
			Style = displayStyle;
		}

		public LoadingScreen.DisplayStyle Style { get; }

		public abstract IEnumerator Run();
	}
}
