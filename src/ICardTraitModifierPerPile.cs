/// <summary>
/// Trait whose pile count modifier is computed from the card and save managers.
/// </summary>
public interface ICardTraitModifierPerPile : ICardTraitDataOrState
{
	int GetPileCountModifier(CardManager cardManager, SaveManager saveManager);
}
