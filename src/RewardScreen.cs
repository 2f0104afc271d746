/*
 * Shows a list of reward titles with collect and skip buttons; ShowDisplayableRewards stores the
 * two callbacks, and ApplyScreenInput, on a button press, clears them, closes the screen, then
 * calls the one saved for that button.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows rewards for the player to collect, or to skip where each of them allows it. Either closes
/// the screen.
/// </summary>
public class RewardScreen : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI rewardsLabel;

	[SerializeField]
	private GameUISelectableButton collectButton;

	[SerializeField]
	private TextMeshProUGUI collectButtonLabel;

	[SerializeField]
	private GameUISelectableButton skipButton;

	[SerializeField]
	private TextMeshProUGUI skipButtonLabel;

	private Action skippedCallback;
	private Action<GrantResult> collectedCallback;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Reward;
	}

	/// <summary>
	/// skipped runs when the player skips; collected when the player collects. closeWhenDone closes
	/// the screen after either.
	/// </summary>
	public void ShowDisplayableRewards(List<IRewardDisplayable> rewards, GrantableRewardData.Source source, Action skipped, bool closeWhenDone, Action<GrantResult> collected)
	{
		skippedCallback = skipped;
		collectedCallback = collected;
		List<string> titles = new List<string>();
		// Skip is offered only if every reward allows it; an empty list leaves it on.
		bool canSkip = true;
		string collectLabel = "ScreenReward_Collect".Localize();
		string skipLabelKey = "ScreenReward_Skip";
		foreach (IRewardDisplayable reward in rewards)
		{
			titles.Add(reward.GetDisplayTitle());
			canSkip &= reward.CanBeSkipped;
			// When several rewards override a label, the last one in the list wins.
			collectLabel = reward.CollectButtonLabelOverride ?? collectLabel;
			skipLabelKey = reward.SkipButtonLabelKeyOverride ?? skipLabelKey;
		}
		rewardsLabel.SetTextSafe(string.Join("\n", titles));
		collectButtonLabel.SetTextSafe(collectLabel);
		// The skip label is set by key and localized by the label, while the collect text is
		// either localized above or taken as given from a reward's override.
		skipButtonLabel.SetLocKey(skipLabelKey);
		skipButton.gameObject.SetActive(canSkip);
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return collectButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (collectButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			// The callback is copied first because Finish nulls both fields before the call.
			Action<GrantResult> callback = collectedCallback;
			Finish();
			// Collecting always reports a GrantResult built with no arguments.
			callback?.Invoke(new GrantResult());
			return true;
		}
		if (skipButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			Action callback = skippedCallback;
			Finish();
			callback?.Invoke();
			return true;
		}
		return false;
	}

	private void Finish()
	{
		skippedCallback = null;
		collectedCallback = null;
		Close();
	}
}
