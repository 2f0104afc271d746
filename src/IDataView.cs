/// <summary>
/// A view that shows one item of a list; index is the item's place in the list.
/// </summary>
public interface IDataView<T> : IDataViewBase
{
	void Set(T data, int index);
}

/// <summary>
/// A view that shows one item of a list with a context shared by the whole list.
/// </summary>
public interface IDataView<T, U> : IDataViewBase
{
	void Set(T data, U context, int index);
}
