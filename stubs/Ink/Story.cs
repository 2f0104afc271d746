// Stand-in for ink (Ink.Runtime): a story player for story files in this stand-in's own JSON format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
	/// <summary>
	/// Plays a story file of this form:
	/// <code>
	/// {
	///   "variables": { "gold": 10, "metMerchant": false, "name": "Ada" },
	///   "knots": {
	///     "start": [
	///       { "text": "Hello {name}, you have {GetGold()} gold.", "tags": ["speaker:merchant"] },
	///       { "set": { "metMerchant": true } },
	///       { "if": "HasItem(\"lantern\")", "text": "Nice lantern." },
	///       { "choices": [
	///         { "text": "Buy", "target": "buy", "if": "gold >= 5" },
	///         { "text": "Leave" } ] }
	///     ],
	///     "buy": [ { "set": { "gold": 5 } }, { "divert": "start" } ]
	///   }
	/// }
	/// </code>
	/// "variables" declares the variables with their first values. The story begins at the knot "start"
	/// (ChoosePathString goes to another); a knot is a list of steps run in order, and the story ends where a
	/// knot ends. A step with an "if"
	/// that does not hold is skipped. Otherwise a step is one of: "text" (one line, with optional "tags");
	/// "choices" (the story stops and offers the options whose "if" holds, each leading to its "target"
	/// knot, or to the end when it has none, once ChooseChoiceIndex takes it); "set" (assigns the variables given) and/or
	/// "divert" (goes on at the start of that knot). Within text, "{expression}" shows the expression's value.
	/// An expression is a literal (10, 1.5, "text", true, false), a variable, a call Name(arg, ...) of a
	/// bound external function, either of these after "!" (not), or two of them compared with ==, !=, &lt;,
	/// &lt;=, &gt; or &gt;=.
	/// </summary>
	public class Story
	{
		public delegate object ExternalFunction(object[] args);

		private static readonly Regex Inline = new Regex(@"\{([^{}]*)\}");
		private static readonly string[] Comparisons = { "==", "!=", "<=", ">=", "<", ">" };

		private readonly JObject knots;
		private readonly Dictionary<string, ExternalFunction> externals = new Dictionary<string, ExternalFunction>();
		private List<Choice> choices = new List<Choice>();
		// Advance has run from the current position: it stands on a line (atLine), on choices, or at the end.
		private bool settled;
		private bool atLine;

		public Story(string json)
		{
			JObject root = JObject.Parse(json);
			knots = root["knots"] as JObject ?? new JObject();
			variablesState = new VariablesState(root["variables"] as JObject);
			state = new StoryState(this);
			state.knot = "start";
		}

		public VariablesState variablesState { get; }

		public StoryState state { get; }

		public bool canContinue
		{
			get
			{
				Advance();
				return atLine;
			}
		}

		public string currentText { get; private set; } = string.Empty;

		public List<string> currentTags { get; } = new List<string>();

		public List<Choice> currentChoices
		{
			get
			{
				Advance();
				return choices;
			}
		}

		/// <summary>
		/// Returns the next line, ending in a newline.
		/// </summary>
		public string Continue()
		{
			if (!canContinue)
			{
				throw new InvalidOperationException("Can't continue: the story has no more lines here; check canContinue first.");
			}
			JObject step = (JObject)((JArray)knots[state.knot])[state.index];
			currentText = Substitute((string)step["text"]) + "\n";
			currentTags.Clear();
			if (step["tags"] is JArray tags)
			{
				foreach (JToken tag in tags)
				{
					currentTags.Add((string)tag);
				}
			}
			state.index++;
			settled = false;
			return currentText;
		}

		/// <summary>
		/// Goes on at the start of the knot.
		/// </summary>
		public void ChoosePathString(string path)
		{
			if (!(knots[path] is JArray))
			{
				throw new InvalidOperationException("Content at path not found: " + path);
			}
			GoTo(path);
		}

		/// <summary>
		/// Follows one of the current choices, by its index; throws for an index not offered, as the library does.
		/// </summary>
		public void ChooseChoiceIndex(int choiceIdx)
		{
			List<Choice> offered = currentChoices;
			if (choiceIdx < 0 || choiceIdx >= offered.Count)
			{
				throw new InvalidOperationException("Choice out of range: " + choiceIdx);
			}
			GoTo(offered[choiceIdx].pathStringOnChoice);
		}

		private void GoTo(string knot)
		{
			state.knot = knot;
			state.index = 0;
			settled = false;
		}

		/// <summary>
		/// Throws when the name is already bound, as the library does.
		/// </summary>
		public void BindExternalFunction(string funcName, Func<object> func)
		{
			BindExternalFunctionGeneral(funcName, args => func());
		}

		public void BindExternalFunctionGeneral(string funcName, ExternalFunction func)
		{
			if (externals.ContainsKey(funcName))
			{
				throw new InvalidOperationException("Function '" + funcName + "' has already been bound.");
			}
			externals[funcName] = func;
		}

		public void TryUnbindExternalFunction(string funcName)
		{
			externals.Remove(funcName);
		}

		internal void Unsettle()
		{
			settled = false;
		}

		/// <summary>
		/// Runs the steps from the story's position up to the next line or choices, or to the end. It runs
		/// when the story is next asked about, so that external functions bound after a move are there.
		/// </summary>
		private void Advance()
		{
			if (settled)
			{
				return;
			}
			settled = true;
			atLine = false;
			choices = new List<Choice>();
			while (state.knot != null && knots[state.knot] is JArray steps && state.index < steps.Count)
			{
				JObject step = (JObject)steps[state.index];
				if (step["if"] != null && !Truthy(Evaluate((string)step["if"])))
				{
					state.index++;
					continue;
				}
				if (step["text"] != null)
				{
					atLine = true;
					return;
				}
				if (step["choices"] is JArray options)
				{
					for (int i = 0; i < options.Count; i++)
					{
						JObject option = (JObject)options[i];
						if (option["if"] == null || Truthy(Evaluate((string)option["if"])))
						{
							choices.Add(new Choice
							{
								text = Substitute((string)option["text"] ?? string.Empty),
								index = choices.Count,
								sourcePath = state.knot + "." + state.index + "." + i,
								pathStringOnChoice = (string)option["target"]
							});
						}
					}
					return;
				}
				if (step["set"] is JObject sets)
				{
					foreach (JProperty set in sets.Properties())
					{
						variablesState[set.Name] = VariablesState.FromToken(set.Value);
					}
				}
				if (step["divert"] != null)
				{
					state.knot = (string)step["divert"];
					state.index = 0;
				}
				else
				{
					state.index++;
				}
			}
		}

		private string Substitute(string text)
		{
			return Inline.Replace(text, match => Show(Evaluate(match.Groups[1].Value)));
		}

		private static string Show(object value)
		{
			if (value is bool flag)
			{
				return flag ? "true" : "false";
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private object Evaluate(string expression)
		{
			int pos = 0;
			object left = EvaluateOperand(expression, ref pos);
			SkipSpace(expression, ref pos);
			foreach (string op in Comparisons)
			{
				if (string.CompareOrdinal(expression, pos, op, 0, op.Length) == 0)
				{
					pos += op.Length;
					return Compare(left, op, EvaluateOperand(expression, ref pos));
				}
			}
			return left;
		}

		private object EvaluateOperand(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos < s.Length && s[pos] == '!')
			{
				pos++;
				return !Truthy(EvaluateOperand(s, ref pos));
			}
			if (pos < s.Length && s[pos] == '"')
			{
				int end = s.IndexOf('"', pos + 1);
				if (end < 0)
				{
					throw new FormatException("Unclosed string in story expression: " + s);
				}
				string literal = s.Substring(pos + 1, end - pos - 1);
				pos = end + 1;
				return literal;
			}
			int start = pos;
			while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '.' || s[pos] == '-'))
			{
				pos++;
			}
			string word = s.Substring(start, pos - start);
			if (word.Length == 0)
			{
				throw new FormatException("Bad story expression: " + s);
			}
			if (word == "true" || word == "false")
			{
				return word == "true";
			}
			if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole))
			{
				return whole;
			}
			if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float real))
			{
				return real;
			}
			SkipSpace(s, ref pos);
			if (pos >= s.Length || s[pos] != '(')
			{
				return variablesState[word];
			}
			pos++;
			List<object> args = new List<object>();
			SkipSpace(s, ref pos);
			while (pos < s.Length && s[pos] != ')')
			{
				args.Add(EvaluateOperand(s, ref pos));
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ',')
				{
					pos++;
				}
			}
			pos++;
			if (!externals.TryGetValue(word, out ExternalFunction function))
			{
				throw new InvalidOperationException("Missing function binding for external '" + word + "'.");
			}
			return function(args.ToArray());
		}

		private static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
			{
				pos++;
			}
		}

		private static object Compare(object left, string op, object right)
		{
			if (op == "==" || op == "!=")
			{
				bool equal = IsNumber(left) && IsNumber(right)
					? Convert.ToDouble(left) == Convert.ToDouble(right)
					: Equals(left, right);
				return equal == (op == "==");
			}
			double a = Convert.ToDouble(left, CultureInfo.InvariantCulture);
			double b = Convert.ToDouble(right, CultureInfo.InvariantCulture);
			switch (op)
			{
				case "<":
					return a < b;
				case "<=":
					return a <= b;
				case ">":
					return a > b;
				default:
					return a >= b;
			}
		}

		private static bool IsNumber(object value)
		{
			return value is int || value is float || value is double || value is long;
		}

		private static bool Truthy(object value)
		{
			if (value is bool flag)
			{
				return flag;
			}
			if (IsNumber(value))
			{
				return Convert.ToDouble(value) != 0d;
			}
			if (value is string text)
			{
				return text.Length > 0;
			}
			return value != null;
		}
	}
}
