using System;
using LansaLix;
using UnityEngine;

/// <summary>
/// Shown at the end of a demo's run; its continue button closes it and goes on as set up.
/// </summary>
public class DemoUpsellScreen : UIScreen
{
	[SerializeField]
	private GameUISelectableButton continueButton;

	private Action onContinue;

	public override ScreenName GetScreenName()
	{
		return ScreenName.DemoUpsell;
	}

	public void Setup(Action continueCallback)
	{
		onContinue = continueCallback;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return continueButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!continueButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			return false;
		}
		Close();
		onContinue?.Invoke();
		return true;
	}
}
