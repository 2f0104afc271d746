using System.Collections.Generic;

public static class ListEqualityExtensions
{
	/// <summary>
	/// True when both lists hold equal items in the same order; two null lists are equal.
	/// </summary>
	public static bool IsEqualList<T>(this IReadOnlyList<T> list, IReadOnlyList<T> other)
	{
		if (list == null || other == null)
		{
			return list == null && other == null;
		}
		if (list.Count != other.Count)
		{
			return false;
		}
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < list.Count; i++)
		{
			if (!comparer.Equals(list[i], other[i]))
			{
				return false;
			}
		}
		return true;
	}
}
