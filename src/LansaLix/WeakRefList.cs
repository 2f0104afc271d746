using System.Collections.Generic;

namespace LansaLix
{
	/// <summary>
	/// A list of objects that may be destroyed while listed: Contains gives false for a destroyed one.
	/// </summary>
	public class WeakRefList<T> : List<T> where T : class
	{
		public new bool Contains(T item)
		{
			if (item is UnityEngine.Object engineObject && engineObject == null)
			{
				return false;
			}
			return base.Contains(item);
		}
	}
}
