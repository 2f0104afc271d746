/*
 * Exposes a relic's card effect data as a read-only list.
 */
using System.Collections.Generic;

public interface ICardEffectRelicEffect
{
	IReadOnlyList<CardEffectData> GetParamCardEffectData();
}
