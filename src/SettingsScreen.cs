/*
 * Shows and edits three preferences held by the preferences manager, which reaches this screen
 * through provider mapping; the screen cannot initialize until that mapping has happened.
 * Initialize subscribes to the sensitivity control and fills every widget from the manager. Input
 * is offered in turn to the sound toggle, the speed button, the sensitivity control and then the
 * close inputs, and the first one that accepts it ends the search.
 */
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The settings, opened from the main menu or with the settings control: the sound on or off, the
/// game's speed and the scroll sensitivity, which the preferences manager keeps. Closing returns to
/// the screen below.
/// </summary>
public class SettingsScreen : UIScreen
{
	[SerializeField]
	private GameUISelectableToggle soundToggle;

	[SerializeField]
	private GameUISelectableButton gameSpeedButton;

	[SerializeField]
	private TextMeshProUGUI gameSpeedLabel;

	[SerializeField]
	private ScrollSensitivityControl scrollSensitivityControl;

	[SerializeField]
	private GameUISelectableButton closeButton;

	private PreferencesManager preferencesManager;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Settings;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.AboveHud;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref preferencesManager);
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		DepInjector.UnmapProvider(removeProvider, ref preferencesManager);
	}

	protected override bool CanInitialize()
	{
		return base.CanInitialize() && preferencesManager != null;
	}

	protected override void Initialize()
	{
		// Sensitivity changes made inside the control reach the preferences only through this
		// listener.
		scrollSensitivityControl.scrollSensitivitySetSignal.AddListener(HandleScrollSensitivitySet);
		Refresh();
	}

	private void Refresh()
	{
		// The toggle shows sound being on, so it holds the inverse of the muted flag.
		soundToggle.isOn = !preferencesManager.GlobalAudioMuted;
		// The label shows the speed enum's name, as given by ToString.
		gameSpeedLabel.SetTextSafe(preferencesManager.GetGameSpeed().ToString());
		scrollSensitivityControl.Set(preferencesManager.ScrollSensitivity);
	}

	private void HandleScrollSensitivitySet(int scrollSensitivity)
	{
		preferencesManager.ScrollSensitivity = scrollSensitivity;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return closeButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (soundToggle.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			// The muted flag is stored as the negation of Toggle's result, which matches the
			// inverted display in Refresh.
			preferencesManager.GlobalAudioMuted = !soundToggle.Toggle();
			return true;
		}
		if (gameSpeedButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			// Steps to the next speed and wraps back to the first. This relies on the enum values
			// running from 0 to count-1: with three speeds, value 2 gives (2+1)%3 = 0.
			SaveManager.GameSpeed next = (SaveManager.GameSpeed)(((int)preferencesManager.GetGameSpeed() + 1) % System.Enum.GetValues(typeof(SaveManager.GameSpeed)).Length);
			preferencesManager.SetGameSpeed(next);
			// Refresh re-reads all three preferences, which updates the speed label.
			Refresh();
			return true;
		}
		if (scrollSensitivityControl.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		// The screen closes on its own button, on any general close input, or on the same Settings
		// control that opens it.
		if (closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) || InputHelper.IsCloseInput(triggeredMappingID) || triggeredMappingID == InputManager.Controls.Settings)
		{
			Close();
			return true;
		}
		// Returning false leaves the input for the caller to handle.
		return false;
	}
}
