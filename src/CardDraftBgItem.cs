using UnityEngine;

public class CardDraftBgItem : MonoBehaviour
{
}
