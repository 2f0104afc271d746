/*
 * Shape of a callback that adds status IDs to show as tooltips for a card effect; the list is
 * passed by ref.
 */
using System.Collections.Generic;

public delegate void TooltipsGetter(CardEffectData cardEffectData, ref List<string> outStatusIdList);
