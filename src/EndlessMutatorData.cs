using UnityEngine;

/// <summary>
/// A mutator that an endless run adds as it goes on.
/// </summary>
[CreateAssetMenu(fileName = "EndlessMutatorData", menuName = "Hades/EndlessMutatorData", order = 2208)]
public sealed class EndlessMutatorData : RelicData
{
}
