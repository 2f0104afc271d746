/// <summary>
/// Card effect that reports its generated card for tooltips, as data or as state.
/// </summary>
public interface ICardEffectConvertCard
{
	CardData GetGeneratedCardDataForTooltip(ICardEffectDataOrState cardEffect);

	CardState GetGeneratedCardStateForTooltip(ICardEffectDataOrState cardEffect);
}
