/// <summary>
/// State for a single bucket: it is set up from one data item, pops nodes and reports when it is
/// empty.
/// </summary>
public interface IBucketState<TData, TNode> where TData : class, IBucketNode<TNode>
{
	bool IsEmpty { get; }

	void Setup(TData bucketData);

	TNode Pop();
}
