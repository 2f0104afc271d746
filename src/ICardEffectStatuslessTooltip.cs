/// <summary>
/// Gives a tooltip base key plus a dynamic strength computed with the relic manager.
/// </summary>
public interface ICardEffectStatuslessTooltip
{
	string GetTooltipBaseKey(CardEffectState cardEffectState);

	int GetDynamicStrength(CardEffectState cardEffectState, RelicManager relicManager);
}
