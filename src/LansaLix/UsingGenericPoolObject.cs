using System;

namespace LansaLix
{
	/// <summary>
	/// Hands a pooled object back to GenericPools when disposed.
	/// </summary>
	public struct UsingGenericPoolObject<T> : IDisposable where T : class
	{
		private T value;
		private readonly Action<T> release;

		internal UsingGenericPoolObject(T value, Action<T> release)
		{
			this.value = value;
			this.release = release;
		}

		public T Value
		{
			get { return value; }
		}

		public void Dispose()
		{
			if (value != null)
			{
				release(value);
				value = null;
			}
		}
	}
}
