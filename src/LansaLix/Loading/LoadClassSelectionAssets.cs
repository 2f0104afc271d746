using System;

namespace LansaLix.Loading
{
	/// <summary>
	/// Loads every clan's champion and starter cards for the run setup screens, behind the full loading screen.
	/// </summary>
	public sealed class LoadClassSelectionAssets : AssetLoadingTask
	{
		public LoadClassSelectionAssets(Action onDone)
			: base(LoadingScreen.DisplayStyle.FullScreen, onDone)
		{
		}

		protected override void StartLoad(AssetLoadingManager manager, AssetLoadingManager.DoesOwnerPassFilter filter, Action callback)
		{
			manager.LoadClassSelectionAssets(filter, callback);
		}
	}
}
