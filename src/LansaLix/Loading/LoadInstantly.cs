using System;
using System.Collections;

namespace LansaLix.Loading
{
	/// <summary>
	/// A task with nothing to load: it calls its callback when its turn in the queue comes. Shown full screen,
	/// it first lets the loading screen come up (a frame) unless waitForDisplay is false.
	/// </summary>
	public sealed class LoadInstantly : LoadingTask
	{
		private readonly Action onDone;
		private readonly bool waitForDisplay;

		public LoadInstantly(LoadingScreen.DisplayStyle displayStyle, Action onDone, bool waitForDisplay = true)
			: base(displayStyle)
		{
			this.onDone = onDone;
			this.waitForDisplay = waitForDisplay;
		}

		public override IEnumerator Run()
		{
			if (waitForDisplay && LoadingScreen.IsDisplaying())
			{
				yield return null;
			}
			onDone?.Invoke();
		}
	}
}
