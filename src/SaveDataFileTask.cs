/*
 * Runs a caller's async function with no value as a save-file task; the base class awaits
 * InvokeTaskAsync, retrying on failure, then calls OnTaskDone, which runs onDoneCallback.
 */
using System;
using System.Threading.Tasks;
using LansaLix.Loading;

/// <summary>
/// A save file task with no result; onDoneCallback runs once it has finished, failed or not.
/// </summary>
public sealed class SaveDataFileTask : SaveDataFileTaskBase
{
	private readonly Func<SaveDataFileTaskBase, Task> taskFunc;
	private readonly Action onDoneCallback;

	public SaveDataFileTask(Func<SaveDataFileTaskBase, Task> taskFunc, LoadingScreen.DisplayStyle displayStyle, string debugName, string defaultUserID, bool logErrorOnSaveDataNotDisplayed = false, int invokeRetriesAfterError = 0, Action<Exception> fileReadWriteErrorCallback = null, Action onDoneCallback = null)
		: base(displayStyle, debugName, defaultUserID, logErrorOnSaveDataNotDisplayed, invokeRetriesAfterError, fileReadWriteErrorCallback)
	{
		this.taskFunc = taskFunc;
		this.onDoneCallback = onDoneCallback;
	}

	protected override Task InvokeTaskAsync()
	{
		// The function is passed this task, so it can, for example, check IsValidUser before
		// touching files.
		return taskFunc(this);
	}

	protected override void OnTaskDone(bool succeeded)
	{
		// succeeded is ignored: the callback runs after success and after a final failure alike.
		onDoneCallback?.Invoke();
	}
}
