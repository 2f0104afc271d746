using UnityEngine;

public class GameOverAccoladeUI : MonoBehaviour
{
}
