using System;
using System.Collections.Generic;

/// <summary>
/// The values of an enum, read once.
/// </summary>
public sealed class EnumValuesCache<T> where T : struct, Enum
{
	public IReadOnlyList<T> Values { get; } = (T[])Enum.GetValues(typeof(T));
}
