/*
 * Holds a tooltip list for its object, shown on a configured side with pivot 0.5, no extra offset
 * and no delay.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Gives its object a list of tooltips to show.
/// </summary>
public class TooltipProviderComponent : MonoBehaviour, ITooltipProvider
{
	[SerializeField]
	private TooltipSide tooltipSide;

	public bool TooltipsEnabled => Tooltips.Count > 0;

	public TooltipSide TooltipSide => tooltipSide;

	public List<TooltipContent> Tooltips { get; } = new List<TooltipContent>();

	public Signal ClearTooltipsSignal { get; } = new Signal();

	public float TooltipSidePivot => 0.5f;

	public float TooltipAdditionalOffset => 0f;

	public float TooltipDelay => 0f;

	/// <summary>
	/// The list is emptied before the signal fires, so listeners see no tooltips left.
	/// </summary>
	public void ClearTooltips()
	{
		Tooltips.Clear();
		ClearTooltipsSignal.Dispatch();
	}
}
