using UnityEngine;

public class UpgradeCardChoiceItem : MonoBehaviour
{
}
