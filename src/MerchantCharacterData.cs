using UnityEngine;

/// <summary>
/// The keeper of a merchant's shop.
/// </summary>
[CreateAssetMenu(fileName = "MerchantCharacterData", menuName = "Hades/MerchantCharacterData", order = 2106)]
public sealed class MerchantCharacterData : GameData
{
}
