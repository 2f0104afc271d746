using UnityEngine;

/// <summary>
/// A covenant: a relic of added difficulty, one for each ascension level.
/// </summary>
[CreateAssetMenu(fileName = "CovenantData", menuName = "Hades/CovenantData", order = 2204)]
public sealed class CovenantData : RelicData
{
}
