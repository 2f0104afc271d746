/// <summary>
/// Implemented by data that can report its CollectableRarity.
/// </summary>
public interface IHasRarity
{
	CollectableRarity GetRarity();
}
