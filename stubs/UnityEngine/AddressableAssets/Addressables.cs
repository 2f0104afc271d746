// Stand-in for the game engine's asset system (UnityEngine.AddressableAssets): loads assets by key from the
// shipped data (EngineRuntime.ResolveAsset); a load finishes on the next frame.
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		private static string KeyText(object key)
		{
			return key is Hash128 hash ? hash.ToString() : key?.ToString();
		}

		// Every key is addressable here; whether its asset exists shows when it loads.
		public static bool HasResourceLocation(object key, out string bundleName)
		{
			bundleName = null;
			return !string.IsNullOrEmpty(KeyText(key));
		}

		public static IAsyncOperation<TObject> LoadAsset<TObject>(object key) where TObject : Object
		{
			LoadOperation<TObject> op = new LoadOperation<TObject>();
			op.Key = key;
			EngineRuntime.AtNextFrame(() =>
			{
				TObject asset = EngineRuntime.LoadAsset(typeof(TObject), KeyText(key)) as TObject;
				op.Complete(asset, asset != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed);
			});
			return op;
		}

		// Assets here are in memory for good: there is nothing to free.
		public static void ReleaseAsset<TObject>(TObject asset) where TObject : Object
		{
		}

		private sealed class LoadOperation<TObject> : AsyncOperationBase<TObject>
		{
		}
	}
}
