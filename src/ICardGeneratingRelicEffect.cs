/*
 * Lists generated cards for tooltips, either as data or as state with a showTitle flag.
 */
using System.Collections.Generic;

public interface ICardGeneratingRelicEffect
{
	List<CardData> GetGeneratedCardDataForTooltip();

	List<CardState> GetGeneratedCardStateForTooltip(out bool showTitle);
}
