using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The highest covenant rank the player has reached, out of all ranks, beside the ranks of the
/// player's friends. A staged new rank shows once it is animated.
/// </summary>
public class CovenantRankMeter : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI rankLabel;

	[SerializeField]
	private TextMeshProUGUI friendsLabel;

	private int numRanks;
	private readonly List<PlayerStats> friends = new List<PlayerStats>();
	private ChecklistChangeData pendingChange;

	public void Initialize(int maxAscensionLevel, int ranks, string platformUserId)
	{
		numRanks = ranks;
		pendingChange = null;
		Show(maxAscensionLevel);
	}

	public void UpdatePlayerAvatar(Texture2D avatar)
	{
	}

	public void ShowFriends(List<PlayerStats> friendStats)
	{
		friends.Clear();
		friends.AddRange(friendStats);
		List<string> lines = new List<string>();
		foreach (PlayerStats stats in friends)
		{
			lines.Add($"{stats.displayName} {stats.maxAscensionLevel}");
		}
		friendsLabel.SetTextSafe(string.Join("\n", lines));
	}

	/// <summary>
	/// A friend's avatar arrived; there is no picture to draw here.
	/// </summary>
	public void UpdateAvatar(PlayerStats stats)
	{
	}

	public void SetChangeData(ChecklistChangeData change)
	{
		pendingChange = change;
		Show(change.oldValue);
	}

	public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		if (pendingChange == null)
		{
			yield break;
		}
		Show(pendingChange.newValue);
		pendingChange = null;
		changeAppliedCallback?.Invoke(transform.position);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}

	/// <summary>
	/// Nothing on the meter takes input.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return false;
	}

	private void Show(int rank)
	{
		rankLabel.SetTextSafe($"{rank}/{numRanks}");
	}
}
