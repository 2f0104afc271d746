using System.Collections;
using System.Collections.Generic;
using System.Text;

public static class IEnumerableUtility
{
	/// <summary>
	/// The items as text: "[a, b, c]".
	/// </summary>
	public static string Print(IEnumerable items)
	{
		StringBuilder text = new StringBuilder("[");
		bool first = true;
		foreach (object item in items)
		{
			if (!first)
			{
				text.Append(", ");
			}
			text.Append(item);
			first = false;
		}
		return text.Append(']').ToString();
	}

	/// <summary>
	/// Removes a random item (drawn from the given stream) and gives it; false when the list is empty.
	/// </summary>
	public static bool TryPopRandomElement<T>(List<T> list, RngId rngId, out T element)
	{
		if (list == null || list.Count == 0)
		{
			element = default;
			return false;
		}
		int index = RandomManager.Range(0, list.Count, rngId);
		element = list[index];
		list.RemoveAt(index);
		return true;
	}

	public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
	{
		if (items == null)
		{
			return true;
		}
		if (items is IReadOnlyCollection<T> collection)
		{
			return collection.Count == 0;
		}
		using (IEnumerator<T> enumerator = items.GetEnumerator())
		{
			return !enumerator.MoveNext();
		}
	}

	/// <summary>
	/// The item at index, or the default when index is outside the list.
	/// </summary>
	public static T GetValueOrDefault<T>(this IList<T> list, int index)
	{
		return list != null && index >= 0 && index < list.Count ? list[index] : default;
	}
}
