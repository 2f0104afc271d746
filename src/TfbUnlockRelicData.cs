using UnityEngine;

/// <summary>
/// The relic won by beating the true final boss in a titan trial.
/// </summary>
[CreateAssetMenu(fileName = "TfbUnlockRelicData", menuName = "Hades/TfbUnlockRelicData", order = 2209)]
public sealed class TfbUnlockRelicData : RelicData
{
}
