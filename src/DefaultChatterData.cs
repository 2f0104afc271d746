/*
 * Serializable pair that links a team type to its default character chatter data.
 */
using System;

[Serializable]
public struct DefaultChatterData
{
	public Team.Type team;

	public CharacterChatterData chatterData;
}
