using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mutator: a relic the player may add to a run to change its rules, and which may bring in
/// special characters.
/// </summary>
[CreateAssetMenu(fileName = "MutatorData", menuName = "Hades/MutatorData", order = 2205)]
public sealed class MutatorData : RelicData
{
	[SerializeField] private List<SpecialCharacterType> enabledSpecialCharacters = new List<SpecialCharacterType>();

	public bool EnablesSpecialCharacter(SpecialCharacterType specialCharacterType)
	{
		return enabledSpecialCharacters.Contains(specialCharacterType);
	}
}
