using System.Collections.Generic;

/// <summary>
/// Something whose text names the power of its effects, traits and triggers (a card, an upgrade, a
/// trigger, a room modifier). CardTextReplacements reads these to fill the text's parameters.
/// </summary>
public interface ILocalizationEffectPower
{
	string GetDebugName();

	ICardEffectDataOrState GetEffectDataOrState(int effectIdx);

	int GetNumTraits();

	ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx);

	ILocalizationEffectPower GetCardTriggerDataOrState(int triggerIdx);

	CharacterTriggerData GetCharacterTriggerData(int triggerIdx);

	RoomModifierData GetRoomModifierData(int index);

	int GetCardPlayedCostStatModifier();

	IReadOnlyList<CardUpgradeData> GetUpgradeData();

	TranslationToken ParseLocalizationParameter(string param);

	string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext);

	int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext);
}
