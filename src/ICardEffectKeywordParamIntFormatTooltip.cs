/// <summary>
/// Gives the base tooltip key for a keyword whose int parameter is formatted.
/// </summary>
public interface ICardEffectKeywordParamIntFormatTooltip
{
	string GetTooltipBaseKey(CardEffectState cardEffectState);
}
