using UnityEngine;

/// <summary>
/// A relic the player collects during a run.
/// </summary>
[CreateAssetMenu(fileName = "CollectableRelicData", menuName = "Hades/CollectableRelicData", order = 2202)]
public sealed class CollectableRelicData : RelicData
{
}
