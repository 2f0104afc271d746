/// <summary>
/// Marks a relic under which enemy waves come without a respite turn between them.
/// </summary>
public interface INoRespiteRelicEffect : IRelicEffect
{
}
