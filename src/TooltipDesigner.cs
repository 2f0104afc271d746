/// <summary>
/// The looks a tooltip can be drawn in.
/// </summary>
public static class TooltipDesigner
{
	public enum TooltipDesignType
	{
		Default,
		BossTitle,
	}
}
