/// <summary>
/// Where a tooltip sits: automatic horizontal or vertical placement, a side, or a corner.
/// </summary>
public enum TooltipSide
{
    HorizontalAuto,
    Top,
    Bottom,
    Left,
    Right,
    VerticalAuto,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
