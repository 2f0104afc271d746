using UnityEngine;

public class MessageUI : MonoBehaviour
{
}
