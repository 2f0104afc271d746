/*
 * Runs a caller's async function as a save-file task and keeps the value it produces; the base
 * class awaits InvokeTaskAsync, with retries, and then calls OnTaskDone, which passes the value to
 * onDoneCallback.
 */
using System;
using System.Threading.Tasks;
using LansaLix.Loading;

/// <summary>
/// A save file task with a result, handed to onDoneCallback (the default value if it failed).
/// </summary>
public sealed class SaveDataFileReturnValueTask<T> : SaveDataFileTaskBase
{
	private readonly Func<SaveDataFileTaskBase, Task<T>> taskFunc;
	private readonly Action<T> onDoneCallback;
	private T result;

	public SaveDataFileReturnValueTask(Func<SaveDataFileTaskBase, Task<T>> taskFunc, LoadingScreen.DisplayStyle displayStyle, string debugName, string defaultUserID, bool logErrorOnSaveDataNotDisplayed = false, int invokeRetriesAfterError = 0, Action<Exception> fileReadWriteErrorCallback = null, Action<T> onDoneCallback = null)
		: base(displayStyle, debugName, defaultUserID, logErrorOnSaveDataNotDisplayed, invokeRetriesAfterError, fileReadWriteErrorCallback)
	{
		this.taskFunc = taskFunc;
		this.onDoneCallback = onDoneCallback;
	}

	protected override async Task InvokeTaskAsync()
	{
		result = await taskFunc(this);
	}

	protected override void OnTaskDone(bool succeeded)
	{
		// On failure the callback gets default(T) (null for a class, 0 for an int) rather than
		// result.
		onDoneCallback?.Invoke(succeeded ? result : default);
	}
}
