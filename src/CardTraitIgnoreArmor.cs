/// <summary>
/// The card's damage goes through armor.
/// </summary>
public sealed class CardTraitIgnoreArmor : CardTraitState
{
}
