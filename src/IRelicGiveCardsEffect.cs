/*
 * Returns a list of the cards the relic may give, using the save manager.
 */
using System.Collections.Generic;

public interface IRelicGiveCardsEffect : IRelicEffect
{
	List<CardData> GetAllPossibleCardsGivenByRelic(SaveManager saveManager);
}
