// Stand-in for the game engine (UnityEngine): a data asset.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineRuntime.InitSerializedDefaults(so);
			EngineRuntime.SendMessage(so, "Awake");
			EngineRuntime.SendMessage(so, "OnEnable");
			return so;
		}
	}
}
