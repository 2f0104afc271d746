using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

/// <summary>
/// Plays a dialogue's film. Nothing plays here: the screen shows the film's name until the player
/// skips it.
/// </summary>
public class DialogueFmvScreen : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI fmvLabel;

	[SerializeField]
	private GameUISelectableButton skipButton;

	public override ScreenName GetScreenName()
	{
		return ScreenName.DialogueFmv;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.AboveHud;
	}

	public void SetFmv(string fmvFileName)
	{
		Log.Info(LogGroups.Dialogue, $"DialogueFmvScreen: {fmvFileName}");
		fmvLabel.SetTextSafe(fmvFileName);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!skipButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) && !InputHelper.IsCloseInput(triggeredMappingID))
		{
			return false;
		}
		Close();
		return true;
	}
}
