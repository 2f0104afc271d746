using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using LansaLix.Platform;

/// <summary>
/// A loading-screen task that reads or writes save files. The file work is async; its
/// continuations are run on the main thread, a step each frame, so game state is only touched
/// there. A failure is retried invokeRetriesAfterError times, then handed to the error callback.
/// The task belongs to the user who was signed in when it was made: IsValidUser tells whether that
/// is still the user.
/// </summary>
public abstract class SaveDataFileTaskBase : LoadingTask
{
	private sealed class MainThreadContext : SynchronizationContext
	{
		private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

		public override void Post(SendOrPostCallback callback, object state)
		{
			queue.Enqueue((callback, state));
		}

		public void Pump()
		{
			while (queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
			{
				item.callback(item.state);
			}
		}
	}

	private readonly string debugName;
	private readonly string defaultUserID;
	private readonly bool logErrorOnSaveDataNotDisplayed;
	private readonly int invokeRetriesAfterError;
	private readonly Action<Exception> fileReadWriteErrorCallback;

	protected SaveDataFileTaskBase(LoadingScreen.DisplayStyle displayStyle, string debugName, string defaultUserID, bool logErrorOnSaveDataNotDisplayed, int invokeRetriesAfterError, Action<Exception> fileReadWriteErrorCallback)
		: base(displayStyle)
	{
		this.debugName = debugName;
		this.defaultUserID = defaultUserID ?? string.Empty;
		this.logErrorOnSaveDataNotDisplayed = logErrorOnSaveDataNotDisplayed;
		this.invokeRetriesAfterError = invokeRetriesAfterError;
		this.fileReadWriteErrorCallback = fileReadWriteErrorCallback;
	}

	/// <summary>
	/// With checkPlayerIDValid the platform must also have a player ID (where play needs one).
	/// This platform has one user at a time, so the primary user is the signed-in one.
	/// </summary>
	public bool IsValidUser(bool checkPlayerIDValid = false, bool checkPrimaryUser = false)
	{
		IPlatformServices platformServices = AppManager.PlatformServices;
		if (platformServices == null)
		{
			return false;
		}
		if (checkPlayerIDValid && !platformServices.HasPlayerID() && platformServices.IsPlayerIDNeededForPlay())
		{
			return false;
		}
		return (platformServices.GetPlayerUniquePlatformID() ?? string.Empty) == defaultUserID;
	}

	protected abstract Task InvokeTaskAsync();

	protected abstract void OnTaskDone(bool succeeded);

	public override IEnumerator Run()
	{
		MainThreadContext context = new MainThreadContext();
		SynchronizationContext previous = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(context);
		Task<bool> work;
		try
		{
			work = InvokeWithRetriesAsync();
		}
		finally
		{
			SynchronizationContext.SetSynchronizationContext(previous);
		}

		while (!work.IsCompleted)
		{
			yield return null;
			SynchronizationContext.SetSynchronizationContext(context);
			try
			{
				context.Pump();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}
		OnTaskDone(work.Result);
	}

	private async Task<bool> InvokeWithRetriesAsync()
	{
		for (int attempt = 0; ; attempt++)
		{
			try
			{
				await InvokeTaskAsync();
				return true;
			}
			catch (Exception ex)
			{
				if (attempt < invokeRetriesAfterError)
				{
					Log.Warning(LogGroups.Save, $"{debugName}: attempt {attempt + 1} failed, retrying: {ex.Message}");
					continue;
				}
				if (logErrorOnSaveDataNotDisplayed)
				{
					Log.Error(LogGroups.Save, $"{debugName} failed: {ex.Message}");
				}
				fileReadWriteErrorCallback?.Invoke(ex);
				return false;
			}
		}
	}
}
