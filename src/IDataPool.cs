using System.Collections.Generic;

/// <summary>
/// An authored pool of data that rewards are drawn from.
/// </summary>
public interface IDataPool<TData>
{
	IReadOnlyList<TData> GetAllChoices();
}
