using System.Collections.Generic;

/// <summary>
/// One card state per unit ability card, made the first time a unit asks for it and shared by
/// every unit with that ability.
/// </summary>
public sealed class UnitAbilityCardStateCache
{
	public static readonly UnitAbilityCardStateCache Instance = new UnitAbilityCardStateCache();

	private readonly Dictionary<CardData, CardState> cardStates = new Dictionary<CardData, CardState>();

	public CardState Get(CardData unitAbility, RelicManager relicManager, SaveManager saveManager)
	{
		if (!cardStates.TryGetValue(unitAbility, out CardState cardState))
		{
			cardState = new CardState(unitAbility, saveManager);
			cardStates.Add(unitAbility, cardState);
		}
		return cardState;
	}
}
