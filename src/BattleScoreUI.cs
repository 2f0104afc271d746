using TMPro;
using UnityEngine;

/// <summary>
/// One battle of the run on the game-over screen, with the score its outcome earned; a battle not
/// fought shows an empty slot.
/// </summary>
[RequireComponent(typeof(ScoreModifierDisplay))]
public class BattleScoreUI : MonoBehaviour, IDataView<CompletedBattleRecord, RunData>
{
	public class ScoreEventData
	{
		public ScoreEvent scoreEvent;
		public string scoreSfxCueName;
	}

	[SerializeField]
	private TextMeshProUGUI battleLabel;

	private PyreHeartData pyreHeartData;

	public ScoreEventData scoreEventData { get; private set; }

	public ScoreModifierDisplay scoreModifierDisplay => GetComponent<ScoreModifierDisplay>();

	public void Set(CompletedBattleRecord record, RunData runData, int index)
	{
		if (record == null)
		{
			Clear();
			return;
		}
		scoreEventData = new ScoreEventData { scoreEvent = record.scoreEvent, scoreSfxCueName = "UI_Score_" + record.scoreEvent };
		ScoringData scoringData = AllGameManagers.Instance.GetSaveManager().GetBalanceData().GetScoringData();
		scoreModifierDisplay.SetScoreModifierData(new ScoreModifierDisplay.Data { points = scoringData.GetScoreForEvent(record.scoreEvent) });
		battleLabel.SetTextSafe($"{index + 1} {record.scoreEvent}");
	}

	public void Clear()
	{
		scoreEventData = null;
		scoreModifierDisplay.SetScoreModifierData(null);
		battleLabel.SetTextSafe(string.Empty);
	}

	/// <summary>
	/// The pyre heart the run was played with, drawn beside each battle.
	/// </summary>
	public void SetPyreHeartData(PyreHeartData heartData)
	{
		pyreHeartData = heartData;
	}
}
