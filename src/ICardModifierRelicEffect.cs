/// <summary>
/// Relic effect that modifies a card state and supplies a tooltip title and body.
/// </summary>
public interface ICardModifierRelicEffect : IRelicEffect
{
	bool ApplyCardStateModifiers(CardState cardState, RelicManager relicManager, SaveManager saveManager, CardManager cardManager);

	bool GetTooltip(out string title, out string body);
}
