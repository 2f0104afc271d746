/*
 * Card UI contract: toggling and querying interactivity, a selectable component, the targeting
 * spline choice and origin, and the card's transform.
 */
using LansaLix;
using UnityEngine;

public interface ICardUI
{
	bool IsCardInteractable();

	void EnableInteractivity(bool isInteractive = true);

	IGameUIComponent SelectableUI { get; }

	bool ShouldUseTargetingSpline();

	Vector3 GetTargetingSplineOriginPosition();

	Transform GetTransform();
}
