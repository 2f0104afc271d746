using UnityEngine;

/// <summary>
/// A relic the enemy brings to a battle.
/// </summary>
[CreateAssetMenu(fileName = "SinsData", menuName = "Hades/SinsData", order = 2203)]
public sealed class SinsData : RelicData
{
}
