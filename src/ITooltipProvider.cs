/*
 * Describes a UI element's tooltips: whether they are enabled, their side, pivot, offset and
 * delay, their content, and a signal to clear them.
 */
using System.Collections.Generic;
using LansaLix;

public interface ITooltipProvider
{
    bool TooltipsEnabled { get; }

    TooltipSide TooltipSide { get; }

    List<TooltipContent> Tooltips { get; }

    Signal ClearTooltipsSignal { get; }

    float TooltipSidePivot { get; }

    float TooltipAdditionalOffset { get; }

    float TooltipDelay { get; }
}
