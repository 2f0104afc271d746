/// <summary>
/// A trait that acts in one moon phase, the one its param int names.
/// </summary>
public interface IMoonPhaseCardTrait : ICardTraitDataOrState
{
}
