// Stand-in for Malee ReorderableList (Malee): a serializable list of items that the editor lets one reorder.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Malee
{
	[Serializable]
	public abstract class ReorderableArray<T>
	{
		[SerializeField] private List<T> array = new List<T>();

		public int Count
		{
			get { return array.Count; }
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return array.GetEnumerator();
		}
	}
}
