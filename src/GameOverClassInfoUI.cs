using UnityEngine;

public class GameOverClassInfoUI : MonoBehaviour
{
}
