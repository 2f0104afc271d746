/// <summary>
/// One tooltip: a title and a body, drawn in a design.
/// </summary>
public class TooltipContent
{
	public string title;
	public string body;
	public TooltipDesigner.TooltipDesignType designType;
	public string relatedId;
	public bool isStatusEffect;
	public bool isSecondary;

	public TooltipContent(string title, string body, TooltipDesigner.TooltipDesignType designType, string relatedId = null, bool isStatusEffect = false, bool isSecondary = false)
	{
		this.title = title;
		this.body = body;
		this.designType = designType;
		this.relatedId = relatedId;
		this.isStatusEffect = isStatusEffect;
		this.isSecondary = isSecondary;
	}
}
