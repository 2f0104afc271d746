using UnityEngine;

public class MerchantCharacterUI : MonoBehaviour
{
}
