/*
 * Fills the labels from a Data object and shows a button only when its text is non-empty. Input
 * goes to Finish, which clears the data, closes the screen and then runs the chosen callback.
 * While data is set, every input is consumed; once it is cleared, input passes through to other
 * screens. The static IsOpen follows the last SetScreenActive call on any dialog.
 */
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A message with one or two buttons. A button runs its callback and closes the dialog; the second
/// button's control (cancel, say) does the same as clicking it. A dialog with no buttons closes on
/// any click.
/// </summary>
public class Dialog : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI contentLabel;

	[SerializeField]
	private GameUISelectableButton button1;

	[SerializeField]
	private TextMeshProUGUI button1Label;

	[SerializeField]
	private GameUISelectableButton button2;

	[SerializeField]
	private TextMeshProUGUI button2Label;

	/// <summary>
	/// Null before Show and after Finish; ApplyScreenInput then returns false.
	/// </summary>
	private Data data;

	public static bool IsOpen { get; private set; }

	public override ScreenName GetScreenName()
	{
		return ScreenName.Dialog;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.Dialog;
	}

	public void Show(Data newData, CutoutOverlay.Data cutoutData)
	{
		data = newData;
		contentLabel.SetTextSafe(data.content);
		button1Label.SetTextSafe(data.button1Text);
		button2Label.SetTextSafe(data.button2Text);
		// A null or empty text hides the button, though its label is still set.
		button1.gameObject.SetActive(!string.IsNullOrEmpty(data.button1Text));
		button2.gameObject.SetActive(!string.IsNullOrEmpty(data.button2Text));
		if (!string.IsNullOrEmpty(data.sfxCueToPlayOnOpen))
		{
			SoundManager.PlaySfxSignal.Dispatch(data.sfxCueToPlayOnOpen);
		}
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);
		IsOpen = active;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// Null when button1 is hidden, so a dialog with only button2 has no default selection.
		return button1.gameObject.activeSelf ? button1 : null;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (data == null)
		{
			return false;
		}
		bool hasButtons = button1.gameObject.activeSelf || button2.gameObject.activeSelf;
		// Checked in order: button1, then button2 or its mapped control, then any click when
		// neither button shows.
		if (button1.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			Finish(data.callback1);
		}
		else if (button2.TryTrigger(mapping, triggeredUI, triggeredMappingID) || (button2.gameObject.activeSelf && triggeredMappingID == data.button2ControlMapping && triggeredMappingID != InputManager.Controls.None))
		{
			Finish(data.callback2);
		}
		else if (!hasButtons && InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			Finish(null);
		}
		// Returns true even when nothing matched, so an open dialog blocks input to screens behind
		// it.
		return true;
	}

	private void Finish(System.Action callback)
	{
		// Cleared before the callback runs, so a callback that calls Show again keeps its new
		// data.
		data = null;
		Close();
		callback?.Invoke();
	}

	public enum Anchor
	{
		Center,
		Top,
		Bottom,
	}

	public class Data
	{
		public string content;
		public string button1Text;
		public string button2Text;
		public System.Action callback1;
		public System.Action callback2;
		/// <summary>
		/// A control that acts as a click on button2 while it is visible; None turns this off.
		/// </summary>
		public InputManager.Controls button2ControlMapping;
		public Anchor anchor;
		public bool showOverlay = true;
		public bool overlayBlocksInteraction = true;
		public string sfxCueToPlayOnOpen;
		public bool hideButtonHints;
	}
}
