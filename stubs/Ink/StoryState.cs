// Stand-in for ink (Ink.Runtime): where a story stands, with its variables, saved and restored as JSON.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
	public class StoryState
	{
		private readonly Story story;
		// The knot being played and the index of its next step.
		internal string knot;
		internal int index;

		internal StoryState(Story story)
		{
			this.story = story;
		}

		public string ToJson()
		{
			JObject saved = new JObject
			{
				["knot"] = knot,
				["index"] = index,
				["variables"] = story.variablesState.ToJObject()
			};
			return saved.ToString(Formatting.None);
		}

		public void LoadJson(string json)
		{
			JObject saved = JObject.Parse(json);
			knot = (string)saved["knot"];
			index = (int)saved["index"];
			story.variablesState.Load(saved["variables"] as JObject);
			story.Unsettle();
		}
	}
}
