using System;

[Serializable]
public sealed class WonAllChallengesMasteryCriteria : UnlockedMasteryCriteriaBase
{
	protected override string InstructionsKey => "MasteryCriteria_WonAllChallenges";

	/// <summary>
	/// The goal is every challenge the player has unlocked; challenges unlock as the player
	/// progresses, so the target grows with them.
	/// </summary>
	public bool UpdateStatus(MetagameSaveData metagameSaveData)
	{
		return SetCounts(metagameSaveData.GetCompletedSpChallengeCount(), metagameSaveData.GetUnlockedSpChallengeCount());
	}
}
