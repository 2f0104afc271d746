/*
 * Each pooled type has its own stack of free objects in Pool<T>, because a generic static class
 * keeps separate statics for each type argument, so List<int> and List<string> never share a
 * stack. A Get method takes an object from that stack and wraps it in a handle together with the
 * matching release method. That release method empties or resets the object and pushes it back.
 * Nothing bounds how many free objects a stack holds.
 */
using System.Collections.Generic;
using System.Text;

namespace LansaLix
{
	/// <summary>
	/// Pools of reusable collections and objects. Each Get hands out an empty object (filled from the given items,
	/// where given) with a handle that gives it back, emptied, when disposed.
	/// </summary>
	public static class GenericPools
	{
		private static class Pool<T> where T : class, new()
		{
			/// <summary>
			/// Locking on the stack itself lets Take and Give be called from several threads.
			/// </summary>
			private static readonly Stack<T> free = new Stack<T>();

			public static T Take()
			{
				lock (free)
				{
					// An empty stack makes a new object instead of waiting, so Take never fails
					// for lack of free items.
					return free.Count > 0 ? free.Pop() : new T();
				}
			}

			public static void Give(T item)
			{
				lock (free)
				{
					free.Push(item);
				}
			}
		}

		public static UsingGenericPoolObject<List<T>> GetList<T>(out List<T> list)
		{
			list = Pool<List<T>>.Take();
			return new UsingGenericPoolObject<List<T>>(list, ReleaseList);
		}

		public static UsingGenericPoolObject<List<T>> GetList<T>(out List<T> list, IEnumerable<T> items)
		{
			UsingGenericPoolObject<List<T>> handle = GetList(out list);
			// Null items hands back the same empty list as the one-argument overload.
			if (items != null)
			{
				list.AddRange(items);
			}
			return handle;
		}

		public static UsingGenericPoolObject<HashSet<T>> GetHashSet<T>(out HashSet<T> set)
		{
			set = Pool<HashSet<T>>.Take();
			return new UsingGenericPoolObject<HashSet<T>>(set, ReleaseHashSet);
		}

		public static UsingGenericPoolObject<HashSet<T>> GetHashSet<T>(out HashSet<T> set, IEnumerable<T> items)
		{
			UsingGenericPoolObject<HashSet<T>> handle = GetHashSet(out set);
			if (items != null)
			{
				set.UnionWith(items);
			}
			return handle;
		}

		public static UsingGenericPoolObject<Dictionary<TKey, TValue>> GetDictionary<TKey, TValue>(out Dictionary<TKey, TValue> dictionary)
		{
			dictionary = Pool<Dictionary<TKey, TValue>>.Take();
			return new UsingGenericPoolObject<Dictionary<TKey, TValue>>(dictionary, ReleaseDictionary);
		}

		public static UsingGenericPoolObject<StringBuilder> GetStringBuilder(out StringBuilder builder)
		{
			builder = Pool<StringBuilder>.Take();
			return new UsingGenericPoolObject<StringBuilder>(builder, ReleaseStringBuilder);
		}

		/// <summary>
		/// An object that implements IGenericPoolObjectOnRelease resets itself when given back.
		/// </summary>
		public static UsingGenericPoolObject<T> Get<T>(out T item) where T : class, new()
		{
			item = Pool<T>.Take();
			return new UsingGenericPoolObject<T>(item, Release);
		}

		private static void ReleaseList<T>(List<T> list)
		{
			// Clear keeps the list's capacity, so a list that grew once comes back out without
			// regrowing.
			list.Clear();
			Pool<List<T>>.Give(list);
		}

		private static void ReleaseHashSet<T>(HashSet<T> set)
		{
			set.Clear();
			Pool<HashSet<T>>.Give(set);
		}

		private static void ReleaseDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
		{
			dictionary.Clear();
			Pool<Dictionary<TKey, TValue>>.Give(dictionary);
		}

		private static void ReleaseStringBuilder(StringBuilder builder)
		{
			builder.Clear();
			Pool<StringBuilder>.Give(builder);
		}

		/// <summary>
		/// Only objects that implement IGenericPoolObjectOnRelease are reset. Any other object goes
		/// back as it was left, and the next Get of that type hands it out unchanged.
		/// </summary>
		private static void Release<T>(T item) where T : class, new()
		{
			(item as IGenericPoolObjectOnRelease)?.OnReleaseGenericPoolObject();
			Pool<T>.Give(item);
		}
	}
}
