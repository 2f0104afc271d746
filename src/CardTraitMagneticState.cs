/// <summary>
/// The card is drawn before the others of its type.
/// </summary>
public sealed class CardTraitMagneticState : CardTraitState
{
}
