using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Finds a type of the game by the name its data records (a class name, or a full name), remembering each
/// answer. Null when there is no such type.
/// </summary>
public static class TypeNameCache
{
	private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

	public static Type GetType(string typeName)
	{
		if (string.IsNullOrEmpty(typeName))
		{
			return null;
		}
		lock (cache)
		{
			if (!cache.TryGetValue(typeName, out Type type))
			{
				type = Find(typeName);
				cache[typeName] = type;
			}
			return type;
		}
	}

	private static Type Find(string typeName)
	{
		Assembly game = typeof(TypeNameCache).Assembly;
		Type type = game.GetType(typeName) ?? Type.GetType(typeName);
		if (type != null)
		{
			return type;
		}
		foreach (Type candidate in game.GetTypes())
		{
			if (candidate.Name == typeName)
			{
				return candidate;
			}
		}
		return null;
	}
}
