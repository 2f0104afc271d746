// Stand-in for ink (Ink.Runtime): the story's variables.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
	public class VariablesState
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal VariablesState(JObject declared)
		{
			Load(declared);
		}

		/// <summary>
		/// Null for a variable the story doesn't have.
		/// </summary>
		public object this[string variableName]
		{
			get
			{
				values.TryGetValue(variableName, out object value);
				return value;
			}
			set
			{
				values[variableName] = value;
			}
		}

		internal void Load(JObject variables)
		{
			if (variables == null)
			{
				return;
			}
			foreach (JProperty variable in variables.Properties())
			{
				values[variable.Name] = FromToken(variable.Value);
			}
		}

		internal JObject ToJObject()
		{
			JObject variables = new JObject();
			foreach (KeyValuePair<string, object> value in values)
			{
				variables[value.Key] = value.Value == null ? JValue.CreateNull() : JToken.FromObject(value.Value);
			}
			return variables;
		}

		/// <summary>
		/// Story numbers become int or float, as the library gives them.
		/// </summary>
		internal static object FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Integer:
					return (int)token;
				case JTokenType.Float:
					return (float)token;
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.String:
					return (string)token;
				default:
					return null;
			}
		}
	}
}
