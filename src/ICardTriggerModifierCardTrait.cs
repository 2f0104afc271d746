/// <summary>
/// Trait that maps a trigger type and its current fire count to a modified fire count.
/// </summary>
public interface ICardTriggerModifierCardTrait : ICardTraitDataOrState
{
	int GetModifiedCardTriggerFireCount(CardTriggerType triggerType, int currentFireCount, CardState playedCard, CharacterState triggeredCharacter, CharacterState dyingCharacter);
}
