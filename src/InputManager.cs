using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Takes each input the player gives, with the UI component it landed on, and hands it to the
/// screens, top first. It also keeps the selected UI component and the kind of device in use.
/// </summary>
public sealed class InputManager : MonoBehaviour, IProvider, IClient
{
	public enum Controls
	{
		None,
		Clicked,
		Cancel,
		Close,
		Escape,
		Settings,
		AccessHud,
		Up,
		Down,
		Left,
		Right,
		PointerEnter,
		PointerExit,
		ShowCardPreview,
		AdvanceDialogue,
		SkipDialogue,
		ToggleAudioMute
	}

	private ScreenManager screenManager;
	private IGameUIComponent selectedComponent;

	public static InputManager Inst { get; private set; }

	public InputDeviceType currentInputDeviceMode { get; private set; } = InputDeviceType.Mouse;
	public InputDeviceType previousInputDeviceMode { get; private set; } = InputDeviceType.None;

	/// <summary>
	/// Keyboard and controller move a selection between components; the mouse points instead.
	/// </summary>
	public bool currentInputModeUsesNavigation => currentInputDeviceMode == InputDeviceType.Keyboard || currentInputDeviceMode == InputDeviceType.Controller;

	private void Awake()
	{
		Inst = this;
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<InputManager>(this);
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref screenManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref screenManager);
	}

	/// <summary>
	/// One input from the player: the control, and the UI component it landed on if any. Returns
	/// true when a screen used it.
	/// </summary>
	public bool TriggerInput(Controls control, IGameUIComponent triggeredUI = null, InputDeviceType device = InputDeviceType.Mouse)
	{
		SetInputDeviceMode(device);

		GameInputControlMapping mapping = new GameInputControlMapping(control);
		Log.Info(LogGroups.UI, $"InputManager: {control} on {(triggeredUI != null ? triggeredUI.gameObject.name : "nothing")}");
		CoreSignals.ControlMappingTriggered.Dispatch(mapping);
		if (triggeredUI != null)
		{
			if (control == Controls.Clicked)
			{
				SelectGameUIComponent(triggeredUI);
			}
			UISignals.GameUITriggered.Dispatch(mapping, triggeredUI);
		}

		return screenManager != null && screenManager.ApplyScreenInput(mapping, triggeredUI, control);
	}

	public void SetInputDeviceMode(InputDeviceType device)
	{
		if (device == currentInputDeviceMode)
		{
			return;
		}

		previousInputDeviceMode = currentInputDeviceMode;
		currentInputDeviceMode = device;
		CoreSignals.InputModeChanged.Dispatch(currentInputDeviceMode, previousInputDeviceMode);
	}

	/// <summary>
	/// Null clears the selection.
	/// </summary>
	public void SelectGameUIComponent(IGameUIComponent component, bool scrollIntoView = false, bool playSound = false)
	{
		selectedComponent = component;
		if (component != null && playSound)
		{
			SoundManager.PlayButtonActivatedSfxSignal.Dispatch(component);
		}
	}

	public IGameUIComponent GetSelectedGameUIComponent()
	{
		return selectedComponent;
	}

	/// <summary>
	/// Selects again what was selected, or the top screen's default when that is gone.
	/// </summary>
	public void ReselectSelectedUI()
	{
		if (selectedComponent != null)
		{
			SelectGameUIComponent(selectedComponent);
		}
		else
		{
			screenManager?.SelectDefaultGameObject();
		}
	}

	/// <summary>
	/// The stand-in has no button art: the labels name the control for each kind of device.
	/// </summary>
	public void GetSpriteAndLabelForMapping(Controls control, out Sprite sprite, out string mouseLabel, out string controllerLabel)
	{
		sprite = null;
		mouseLabel = control.ToString();
		controllerLabel = control.ToString();
	}
}
