using UnityEngine;

public class BattleScoreUI : MonoBehaviour
{
}
