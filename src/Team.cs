/*
 * Names the two sides as bit flags, gives each side's opponent, and tests values for flags.
 */
using System;

public static class Team
{
	[Flags]
	public enum Type
	{
		None = 0,
		Heroes = 1,
		Monsters = 2
	}

	public static Type GetOppositeTeam(Type team)
	{
		switch (team)
		{
			case Type.Heroes:
				return Type.Monsters;
			case Type.Monsters:
				return Type.Heroes;
			default:
				return Type.None;
		}
	}

	/// <summary>
	/// True only when value holds every flag passed; with no flags, or only None, it is true.
	/// </summary>
	public static bool HasFlags(Type value, params Type[] flags)
	{
		foreach (Type flag in flags)
		{
			if ((value & flag) != flag)
			{
				return false;
			}
		}
		return true;
	}
}
