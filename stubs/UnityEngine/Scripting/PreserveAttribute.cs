// Stand-in for the game engine (UnityEngine.Scripting): keeps a member from being stripped.
using System;

namespace UnityEngine.Scripting
{
	public class PreserveAttribute : Attribute
	{
	}
}
