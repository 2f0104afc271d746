using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

namespace LansaLix.Loading
{
	/// <summary>
	/// The queue of loading work. Tasks run one at a time in the order they were added, from the frame after the
	/// first is added, as a coroutine on the
	/// GlobalMonoBehavior. While a task whose display style is FullScreen (or one added with showScreen) runs, the
	/// loading screen is displayed; when the queue has drained after such a task, the screen transitions out:
	/// TransitionStartingSignal, then TransitionCompleteSignal a frame later.
	/// </summary>
	public static class LoadingScreen
	{
		public enum DisplayStyle
		{
			FullScreen,
			Spinner,
			Background
		}

		public static readonly Signal TransitionStartingSignal = new Signal();
		public static readonly Signal TransitionCompleteSignal = new Signal();

		private static readonly Queue<(LoadingTask task, bool showScreen)> queue = new Queue<(LoadingTask, bool)>();
		private static bool working;
		private static bool displaying;
		private static GlobalMonoBehavior runner;

		public static void AddTask(LoadingTask task, bool showScreen = false)
		{
			if (task == null)
			{
				return;
			}
			// The runner is gone when the game it lived in was taken down mid-work: the work queued for that
			// game went with it, and the queue starts again.
			if (working && runner == null)
			{
				queue.Clear();
				working = false;
				displaying = false;
			}
			queue.Enqueue((task, showScreen));
			if (!working)
			{
				working = true;
				runner = GlobalMonoBehavior.Inst;
				runner.StartCoroutine(ProcessQueue());
			}
		}

		/// <summary>
		/// True while tasks are queued or running.
		/// </summary>
		public static bool IsWorking()
		{
			return working;
		}

		/// <summary>
		/// True while the loading screen covers the game, up to the end of its transition out.
		/// </summary>
		public static bool IsDisplaying()
		{
			return displaying;
		}

		private static IEnumerator ProcessQueue()
		{
			// Work starts on the next frame, never inside the AddTask call.
			yield return null;
			while (queue.Count > 0)
			{
				(LoadingTask task, bool showScreen) = queue.Dequeue();
				if (showScreen || task.Style == DisplayStyle.FullScreen)
				{
					displaying = true;
				}
				yield return RunGuarded(task);
			}

			working = false;
			if (displaying)
			{
				TransitionStartingSignal.Dispatch();
				yield return null;
				displaying = false;
				TransitionCompleteSignal.Dispatch();
			}
		}

		/// <summary>
		/// Runs the task's routine, nested routines in place, so that a task that throws is logged and ends
		/// without stopping the queue.
		/// </summary>
		private static IEnumerator RunGuarded(LoadingTask task)
		{
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			IEnumerator routine;
			try
			{
				routine = task.Run();
			}
			catch (Exception ex)
			{
				Log.Error(LogGroups.AssetLoading, "Loading task " + task.GetType().Name + " failed: " + ex);
				yield break;
			}
			if (routine != null)
			{
				stack.Push(routine);
			}
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception ex)
				{
					Log.Error(LogGroups.AssetLoading, "Loading task " + task.GetType().Name + " failed: " + ex);
					yield break;
				}
				if (!moved)
				{
					stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				yield return top.Current;
			}
		}
	}
}
