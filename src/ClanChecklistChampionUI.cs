using UnityEngine;

public class ClanChecklistChampionUI : MonoBehaviour
{
}
