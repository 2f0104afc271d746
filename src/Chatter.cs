using UnityEngine;

public class Chatter : MonoBehaviour
{
}
