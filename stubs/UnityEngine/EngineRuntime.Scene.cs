// Stand-in for the game engine (UnityEngine): what a scene file does once its objects exist, for the start that
// builds the scene in code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class EngineRuntime
	{
		// Fills the unset serialized Component fields of an object already in the scene, as Create does, once the
		// references between the scene's objects are set.
		public static void FillSerializedFields(Component owner)
		{
			Fill(owner, new HashSet<Type>());
		}

		// The components of a type on every active object in the scene, as the engine's FindObjectsOfType finds them.
		public static List<T> FindActive<T>()
		{
			List<T> found = new List<T>();
			foreach (GameObject go in s_Objects)
			{
				if (!go.m_IsAsset && go.activeInHierarchy)
				{
					found.AddRange(go.GetComponents<T>());
				}
			}
			return found;
		}
	}
}
