using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the units say in battle: each unit says one thing at a time, about the last event that
/// concerned it (an attack, a slay, a trigger), until its chatter is cleared.
/// </summary>
public class Chatter : MonoBehaviour
{
	private readonly Dictionary<CharacterState, string> currentChatter = new Dictionary<CharacterState, string>();

	public void CharacterAttacking(CharacterState character)
	{
		Say(character, "Attacking");
	}

	public void CharacterSlayed(CharacterState character)
	{
		Say(character, "Slayed");
	}

	public void CharacterTrigger(CharacterState character, CharacterTriggerData.Trigger trigger)
	{
		Say(character, trigger.ToString());
	}

	public void ClearCharacterChatter(CharacterState character)
	{
		if (character != null)
		{
			currentChatter.Remove(character);
		}
	}

	private void Say(CharacterState character, string chatterEvent)
	{
		if (character != null && character.GetCharacterChatterData() != null)
		{
			currentChatter[character] = chatterEvent;
		}
	}
}
