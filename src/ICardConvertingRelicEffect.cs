/*
 * Fills lists passed by ref with converted cards, as data or as state, for tooltips.
 */
using System.Collections.Generic;

public interface ICardConvertingRelicEffect
{
	void GetConvertedCardDataForTooltip(ref List<CardData> convertedCards);

	void GetConvertedCardStateForTooltip(ref List<CardState> convertedCards);
}
