/// <summary>
/// Returns the character data a relic generates, for tooltip display.
/// </summary>
public interface ICharacterGeneratingRelicEffect
{
	CharacterData GetGeneratedCharacterDataForTooltip();
}
