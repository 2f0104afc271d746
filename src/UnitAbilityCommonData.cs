using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Triggers every unit with an ability gets, whatever the ability.
/// </summary>
[CreateAssetMenu(fileName = "UnitAbilityCommonData", menuName = "Hades/UnitAbilityCommonData", order = 2511)]
public sealed class UnitAbilityCommonData : GameData
{
	[SerializeField]
	private List<CharacterTriggerData> commonTriggers = new List<CharacterTriggerData>();

	public List<CharacterTriggerData> GetCommonTriggers()
	{
		return commonTriggers;
	}
}
