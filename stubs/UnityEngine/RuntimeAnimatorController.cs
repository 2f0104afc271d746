// Stand-in for the game engine (UnityEngine): an animation state machine asset. Here it holds, for each trigger,
// the clip the trigger plays: its length and the animation events (method names) sent when it ends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		[Serializable]
		public class Clip
		{
			public string trigger;
			public float length;
			public string[] events;

			public Clip()
			{
			}

			public Clip(string trigger, float length, params string[] events)
			{
				this.trigger = trigger;
				this.length = length;
				this.events = events;
			}
		}

		public List<Clip> clips = new List<Clip>();
	}
}
