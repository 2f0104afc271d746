/*
 * Declares whether a unit's death uses the default effect or none.
 */
using UnityEngine;

public class CharacterDeathVFX : MonoBehaviour
{
	public enum Type
	{
		Default,
		None,
	}
}
