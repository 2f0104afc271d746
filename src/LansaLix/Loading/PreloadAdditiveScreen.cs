using System;
using System.Collections;

namespace LansaLix.Loading
{
	/// <summary>
	/// Readies a screen that is shown on top of others before it is needed. The screens are built with the scene,
	/// so there is nothing to load: the task warns when the screen manager does not know the screen, and calls
	/// back.
	/// </summary>
	public sealed class PreloadAdditiveScreen : LoadingTask
	{
		private readonly ScreenName screenName;
		private readonly Action onDone;

		public PreloadAdditiveScreen(ScreenName screenName, Action onDone)
			: base(LoadingScreen.DisplayStyle.Background)
		{
			this.screenName = screenName;
			this.onDone = onDone;
		}

		public override IEnumerator Run()
		{
			ScreenManager screenManager = AllGameManagers.Instance?.GetScreenManager();
			if (screenManager != null && screenManager.GetScreen(screenName) == null)
			{
				Logging.Log.Warning(Logging.LogGroups.UI, "PreloadAdditiveScreen: screen " + screenName + " is not in the scene");
			}
			onDone?.Invoke();
			yield break;
		}
	}
}
