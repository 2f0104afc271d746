/*
 * Listener handed the deck's cards and a separate visible count on change.
 */
using System.Collections.Generic;

public interface IDeckNotifications
{
	void DeckChangedNotification(List<CardState> deck, int visibleDeckCount);
}
