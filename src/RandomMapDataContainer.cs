using UnityEngine;

/// <summary>
/// A map node that stands for nodes drawn at random when the run reaches it.
/// </summary>
[CreateAssetMenu(fileName = "RandomMapDataContainer", menuName = "Hades/RandomMapDataContainer", order = 2110)]
public sealed class RandomMapDataContainer : MapNodeData
{
}
