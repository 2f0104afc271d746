/// <summary>
/// Which stats to compare against: none, local, or a friend's.
/// </summary>
public enum StatComparisonType
{
    None,
    Local,
    Friend
}
