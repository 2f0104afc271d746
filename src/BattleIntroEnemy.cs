using TMPro;
using UnityEngine;

/// <summary>
/// One enemy of the coming battle on the intro screen: its name, attack and health. It hides when
/// there is no enemy for its place.
/// </summary>
public class BattleIntroEnemy : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private TextMeshProUGUI statsLabel;

	public void Set(CharacterData enemy, Vector2 displayOffset, AllGameManagers allGameManagers)
	{
		if (enemy == null)
		{
			Clear();
			return;
		}
		gameObject.SetActive(true);
		nameLabel.SetTextSafe(enemy.GetName());
		statsLabel.SetTextSafe($"{enemy.GetAttackDamage()}/{enemy.GetHealth()}");
	}

	public void Clear()
	{
		nameLabel.SetTextSafe(string.Empty);
		statsLabel.SetTextSafe(string.Empty);
		gameObject.SetActive(false);
	}
}
