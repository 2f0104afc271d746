using TMPro;
using UnityEngine;

/// <summary>
/// A stat the finished run stood out in, against the player's best or a friend's; hidden when
/// there is none for it.
/// </summary>
public class GameOverAccoladeUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI statLabel;

	[SerializeField]
	private TextMeshProUGUI comparisonLabel;

	public void Set(IStatComparisonResult statResult, RunAggregateData runData, AllGameData allGameData)
	{
		gameObject.SetActive(true);
		statLabel.SetTextSafe(statResult.GetStatName());
		string friend = statResult.GetCompareFriend();
		comparisonLabel.SetTextSafe(string.IsNullOrEmpty(friend) ? statResult.GetResultType().ToString() : $"{statResult.GetResultType()} {friend}");
	}

	public void Clear()
	{
		statLabel.SetTextSafe(string.Empty);
		comparisonLabel.SetTextSafe(string.Empty);
		gameObject.SetActive(false);
	}

	public void ResetAnimation()
	{
		transform.localScale = Vector3.one;
	}
}
