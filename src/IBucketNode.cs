/// <summary>
/// Marks bucket data whose entries are drawn as TNode values.
/// </summary>
public interface IBucketNode<TNode>
{
}
