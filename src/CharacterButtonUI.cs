using UnityEngine;

public class CharacterButtonUI : MonoBehaviour
{
}
