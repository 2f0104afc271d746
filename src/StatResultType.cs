/// <summary>
/// Result of comparing a stat: none, same, better or worse.
/// </summary>
public enum StatResultType
{
    None,
    Same,
    Better,
    Worse
}
