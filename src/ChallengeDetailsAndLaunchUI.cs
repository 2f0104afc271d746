using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The selected special challenge: its clans and covenant, a button to start it once it is
/// unlocked, and one to resume it when a run of it is saved.
/// </summary>
public class ChallengeDetailsAndLaunchUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI detailsLabel;

	[SerializeField]
	private GameUISelectableButton startButton;

	[SerializeField]
	private GameUISelectableButton resumeButton;

	private SaveManager saveManager;
	private SpChallengeData challengeData;

	public readonly Signal<SpChallengeData> ChallengeStartedSignal = new Signal<SpChallengeData>();

	public readonly Signal<SpChallengeData> ChallengeResumedSignal = new Signal<SpChallengeData>();

	public void Initialize(SaveManager setSaveManager, ScreenManager setScreenManager)
	{
		saveManager = setSaveManager;
	}

	/// <summary>
	/// The node is named after its challenge's id.
	/// </summary>
	public void SetChallenge(ChallengeNode node)
	{
		challengeData = node != null ? saveManager.GetBalanceData().GetSpChallenges().Find(data => data.GetID() == node.name) : null;
		startButton.gameObject.SetActive(challengeData != null);
		if (challengeData == null)
		{
			detailsLabel.SetTextSafe(string.Empty);
			resumeButton.gameObject.SetActive(false);
			return;
		}
		startButton.interactable = IsUnlocked(challengeData);
		detailsLabel.SetTextSafe($"{challengeData.GetMainClan().GetTitle()} / {challengeData.GetAlliedClan().GetTitle()} {challengeData.GetCovenantLevel()}");
		SaveData savedRun = saveManager.GetMalickaChallengeSaveData();
		resumeButton.gameObject.SetActive(saveManager.HasRun(RunType.MalickaChallenge) && savedRun != null && savedRun.GetGameSequence() != SaveData.GameSequence.GameOver && savedRun.GetSpChallengeId() == challengeData.GetID());
	}

	/// <summary>
	/// The challenges open one after the other: the first with the challenge runs, each next one
	/// once the one before it is won. An opened challenge is kept as unlocked in the metagame save.
	/// </summary>
	private bool IsUnlocked(SpChallengeData challenge)
	{
		MetagameSaveData metagameSave = saveManager.GetMetagameSave();
		List<SpChallengeData> challenges = saveManager.GetBalanceData().GetSpChallenges();
		int index = challenges.IndexOf(challenge);
		if (index == 0 || (index > 0 && metagameSave.HasCompletedSpChallenge(challenges[index - 1].GetID())))
		{
			metagameSave.TrackSpChallengeUnlock(challenge.GetID());
		}
		return metagameSave.HasUnlockedSpChallenge(challenge.GetID());
	}

	/// <summary>
	/// The start button, while the details hold the focus.
	/// </summary>
	public IGameUIComponent GetDefaultGameUISelectable(bool detailsFocused)
	{
		return detailsFocused && challengeData != null ? startButton : null;
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (startButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			ChallengeStartedSignal.Dispatch(challengeData);
			return true;
		}
		if (resumeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			ChallengeResumedSignal.Dispatch(challengeData);
			return true;
		}
		return false;
	}
}
