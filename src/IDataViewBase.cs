/// <summary>
/// A view that can be emptied, so a pooled view can be reused for other data.
/// </summary>
public interface IDataViewBase
{
	void Clear();
}
