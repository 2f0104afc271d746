using System;
using System.Collections;

namespace LansaLix.Loading
{
	/// <summary>
	/// A task that asks the asset loading manager for some assets and ends when the manager calls back. The
	/// filter keeps out what needs a DLC that is not installed.
	/// </summary>
	public abstract class AssetLoadingTask : LoadingTask
	{
		private readonly Action onDone;

		protected AssetLoadingTask(LoadingScreen.DisplayStyle displayStyle, Action onDone)
			: base(displayStyle)
		{
			this.onDone = onDone;
		}

		protected abstract void StartLoad(AssetLoadingManager manager, AssetLoadingManager.DoesOwnerPassFilter filter, Action callback);

		public override IEnumerator Run()
		{
			AssetLoadingManager manager = AssetLoadingManager.GetInst();
			if (manager != null)
			{
				bool loaded = false;
				SaveManager saveManager = AllGameManagers.Instance?.GetSaveManager();
				AssetLoadingManager.DoesOwnerPassFilter filter = null;
				if (saveManager != null)
				{
					filter = owner => AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, saveManager);
				}
				StartLoad(manager, filter, () => loaded = true);
				while (!loaded)
				{
					yield return null;
				}
			}
			else
			{
				Logging.Log.Warning(Logging.LogGroups.AssetLoading, GetType().Name + ": no asset loading manager, nothing loaded");
			}
			onDone?.Invoke();
		}
	}
}
