/*
 * Source of nodes across several buckets: it loads bucket data, pops nodes, cleans its states and
 * reports when all buckets are empty.
 */
using System.Collections.Generic;

public interface IBucket<TData, TNode> where TData : class, IBucketNode<TNode>
{
	void AddBucketData(List<TData> bucketData);

	TNode Pop();

	void CleanStates();

	bool AllBucketsEmpty { get; }
}
