using UnityEngine;

public class ClassLevelMeterUI : MonoBehaviour
{
}
