using UnityEngine;

public class BattleIntroEnemy : MonoBehaviour
{
}
