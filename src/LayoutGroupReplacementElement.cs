using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Lays out the cards under its object. The layout can be frozen so that cards leaving it don't
/// move the others.
/// </summary>
public class LayoutGroupReplacementElement : MonoBehaviour
{
	private bool layoutEnabled = true;

	public void EnableLayoutGroup()
	{
		layoutEnabled = true;
	}

	public void DisableLayoutGroup()
	{
		layoutEnabled = false;
	}

	/// <summary>
	/// One card per item under this object (views beyond the items are hidden); collection is
	/// filled with the cards' selectables.
	/// </summary>
	public List<CardUI> PopulateViewList(IList<CardUI.StateParams> items, bool hideUnusedViews, List<IGameUIComponent> collection)
	{
		List<CardUI> cardUIs = GameObjectUtil.PopulateViewList<CardUI.StateParams, CardUI>(this, items);
		collection?.Clear();
		foreach (CardUI cardUI in cardUIs)
		{
			collection?.Add(cardUI.SelectableUI);
		}
		return cardUIs;
	}
}
