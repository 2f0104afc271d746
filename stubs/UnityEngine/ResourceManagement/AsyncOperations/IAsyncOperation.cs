// Stand-in for the game engine's asset system (UnityEngine.ResourceManagement.AsyncOperations): a load in progress.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public interface IAsyncOperation<TObject> : IEnumerator
	{
		AsyncOperationStatus Status { get; }

		TObject Result { get; }

		bool IsDone { get; }

		event Action<IAsyncOperation<TObject>> Completed;
	}
}
