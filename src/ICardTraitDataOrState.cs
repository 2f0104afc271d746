/// <summary>
/// Parameter reads shared by card trait data and state: the trait name, three ints with one
/// save-modified form, status effects with per-stack modification, relic-modified stacks and
/// upgrade data.
/// </summary>
public interface ICardTraitDataOrState
{
	string GetTraitStateName();

	int GetParamInt();

	int GetModifiedParamInt(SaveManager saveManager);

	int GetParamInt2();

	int GetParamInt3();

	StatusEffectStackData[] GetParamStatusEffects();

	int GetModifiedStatusEffectStacks(StatusEffectStackData statusEffectStackData);

	CardUpgradeData GetCardUpgradeDataParam();

	StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false);
}
