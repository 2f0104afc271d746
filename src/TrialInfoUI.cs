using UnityEngine;

public class TrialInfoUI : MonoBehaviour
{
}
