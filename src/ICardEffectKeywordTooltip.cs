/// <summary>
/// Gives a keyword tooltip base key; its signature matches the int-format variant.
/// </summary>
public interface ICardEffectKeywordTooltip
{
	string GetTooltipBaseKey(CardEffectState cardEffectState);
}
