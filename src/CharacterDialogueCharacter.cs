using UnityEngine;

public class CharacterDialogueCharacter : MonoBehaviour
{
}
