// Stand-in for the game engine's asset system (UnityEngine.ResourceManagement.AsyncOperations): the base of loads.
// Yielded from a coroutine, it waits until the load is done.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public class AsyncOperationBase<TObject> : IAsyncOperation<TObject>
	{
		protected TObject m_Result;
		protected AsyncOperationStatus m_Status;
		private Action<IAsyncOperation<TObject>> m_Completed;

		public object Key { get; set; }

		public AsyncOperationStatus Status
		{
			get { return m_Status; }
		}

		public TObject Result
		{
			get { return m_Result; }
		}

		public bool IsDone
		{
			get { return m_Status != AsyncOperationStatus.None; }
		}

		// As in the engine, a handler added to a finished operation is called at once.
		public event Action<IAsyncOperation<TObject>> Completed
		{
			add
			{
				if (IsDone)
				{
					value(this);
				}
				else
				{
					m_Completed += value;
				}
			}
			remove
			{
				m_Completed -= value;
			}
		}

		internal void Complete(TObject result, AsyncOperationStatus status)
		{
			m_Result = result;
			m_Status = status;
			Action<IAsyncOperation<TObject>> completed = m_Completed;
			m_Completed = null;
			completed?.Invoke(this);
		}

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !IsDone;
		}

		public void Reset()
		{
		}
	}
}
