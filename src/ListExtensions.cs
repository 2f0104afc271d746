using System.Collections.Generic;

public static class ListExtensions
{
	public static bool HasIndex<T>(this IReadOnlyList<T> list, int index)
	{
		return list != null && index >= 0 && index < list.Count;
	}

	/// <summary>
	/// An item drawn from the given stream; the default when the list is empty.
	/// </summary>
	public static T RandomElement<T>(this IReadOnlyList<T> list, RngId rngId)
	{
		return list == null || list.Count == 0 ? default : list[RandomManager.Range(0, list.Count, rngId)];
	}

	/// <summary>
	/// Puts the items in a random order drawn from the given stream.
	/// </summary>
	public static void Shuffle<T>(this List<T> list, RngId rngId)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = RandomManager.Range(0, i + 1, rngId);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}

	/// <summary>
	/// Removes the later copies of items that appear more than once, keeping the order.
	/// </summary>
	public static void RemoveDuplicates<T>(this List<T> list)
	{
		HashSet<T> seen = new HashSet<T>();
		list.RemoveAll(item => !seen.Add(item));
	}
}
