/*
 * Exposes a selectable game UI component together with its tooltip provider component.
 */
using LansaLix;

public interface ITooltipRehoverable
{
    IGameUIComponent gameUISelectable { get; }
    TooltipProviderComponent tooltipProvider { get; }
}
