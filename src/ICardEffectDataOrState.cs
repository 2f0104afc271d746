/// <summary>
/// Parameter reads shared by card effect data and state: a single int or a min–max range, each in
/// modified and unmodified form, status effect stacks either plain or modified by relics, character
/// and card context, and card and upgrade params.
/// </summary>
public interface ICardEffectDataOrState
{
	bool GetUseIntRange();

	int GetParamInt();

	int GetUnmodifiedParamInt();

	int GetParamMinInt();

	int GetUnmodifiedParamMinInt();

	int GetParamMaxInt();

	int GetUnmodifiedParamMaxInt();

	StatusEffectStackData[] GetParamStatusEffectStackData();

	StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false);

	CardData GetParamCardData();

	CardUpgradeData GetParamCardUpgradeData();

	bool GetDisallowStatusEffectStackModifiers();
}
