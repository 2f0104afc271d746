/*
 * Turns each tracked game event into one flat JSON object. A concrete event class contributes only
 * its name: EventName strips the trailing "Event" from the class name, and every class shares the
 * generic slots declared here. Events built with a CommonRunProperties also write that run's
 * fields; those built without it, BootEvent and DialogueSeenEvent, write none. ToJson builds the
 * object from the Pair and AddIfSet helpers. Those helpers escape through Quote, which
 * Analytics.Record also uses when it adds the producer fields in front.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LansaLix.Analytics
{
	/// <summary>
	/// The events the game tracks. Each carries generic slots (string1, int1, ...) whose meaning the tracking
	/// call gives, and, for run events, the run's common properties at the time.
	/// </summary>
	public abstract class AnalyticsEvent : IAnalyticsEvent
	{
		public enum ProducerType
		{
			Client,
			Server
		}

		/// <summary>
		/// Who sends the events; set once per session.
		/// </summary>
		public struct CommonProperties
		{
			public ProducerType producerType;
			public string buildNumber;
			public string producerId;
		}

		/// <summary>
		/// The state of the run an event happened in.
		/// </summary>
		public struct CommonRunProperties
		{
			public string runId;
			public string runType;
			public string mainClassId;
			public string subClassId;
			public int mainClassLevel;
			public int subClassLevel;
			public int mainChampionId;
			public int subChampionId;
			public int battleIndex;
			public int ascensionLevel;
			public bool isEndless;
			public string pyreHeartId;
			public int numRestartsUsedThisRun;
			public int numUndosUsedThisRun;
		}

		public sealed class BootEvent : AnalyticsEvent
		{
		}

		/// <summary>
		/// Like BootEvent, it has no constructor taking run properties, so runProperties stays null
		/// and ToJson writes no run fields.
		/// </summary>
		public sealed class DialogueSeenEvent : AnalyticsEvent
		{
		}

		public sealed class BattleStartEvent : AnalyticsEvent
		{
			public BattleStartEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class BattleEndEvent : AnalyticsEvent
		{
			public BattleEndEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class RunEndEvent : AnalyticsEvent
		{
			public RunEndEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class CovenantUnlockEvent : AnalyticsEvent
		{
			public CovenantUnlockEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class ClassUnlockEvent : AnalyticsEvent
		{
			public ClassUnlockEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class PyreHeartUnlockEvent : AnalyticsEvent
		{
			public PyreHeartUnlockEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class ClassLevelUpEvent : AnalyticsEvent
		{
			public ClassLevelUpEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class CardPickEvent : AnalyticsEvent
		{
			public CardPickEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class CardsMergedEvent : AnalyticsEvent
		{
			public CardsMergedEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class ChampionUpgradeEvent : AnalyticsEvent
		{
			public ChampionUpgradeEvent(CommonRunProperties run) : base(run) { }
		}

		public sealed class EquipmentGraftedToUnitEvent : AnalyticsEvent
		{
			public EquipmentGraftedToUnitEvent(CommonRunProperties run) : base(run) { }
		}

		public string string1;
		public string string2;
		public string string3;
		public string string4;
		public string stringSelected1;
		public int int1;
		public int int2;
		public int int3;
		public bool bool1;
		public string[] stringArray1;
		public string[] stringArray2;
		public string[] stringArray3;

		/// <summary>
		/// Null for events made by the parameterless constructor; the nullable wrapper lets ToJson
		/// tell "no run" apart from a run whose fields are all default.
		/// </summary>
		private readonly CommonRunProperties? runProperties;

		protected AnalyticsEvent()
		{
		}

		protected AnalyticsEvent(CommonRunProperties runProperties)
		{
			this.runProperties = runProperties;
		}

		public string EventName
		{
			get
			{
				string name = GetType().Name;
				// Ordinal comparison keeps the suffix test free of culture rules. BattleStartEvent
				// gives "BattleStart"; a class name without the suffix is returned whole.
				return name.EndsWith("Event", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Event".Length) : name;
			}
		}

		/// <summary>
		/// Field order is fixed: event name, then slots, then run fields. Analytics.Record drops
		/// the first character of this string and puts its producer fields in its place, so the
		/// result must keep starting with "{".
		/// </summary>
		public string ToJson()
		{
			List<string> fields = new List<string>();
			fields.Add(Pair("event", EventName));
			// String and array slots are written only when non-null, so an unset one is absent
			// from the record rather than null.
			AddIfSet(fields, "string1", string1);
			AddIfSet(fields, "string2", string2);
			AddIfSet(fields, "string3", string3);
			AddIfSet(fields, "string4", string4);
			AddIfSet(fields, "stringSelected1", stringSelected1);
			// Int and bool slots have no unset state and are always written; an untouched int1
			// appears as 0.
			fields.Add(Pair("int1", int1));
			fields.Add(Pair("int2", int2));
			fields.Add(Pair("int3", int3));
			fields.Add(Pair("bool1", bool1));
			AddIfSet(fields, "stringArray1", stringArray1);
			AddIfSet(fields, "stringArray2", stringArray2);
			AddIfSet(fields, "stringArray3", stringArray3);
			if (runProperties.HasValue)
			{
				CommonRunProperties run = runProperties.Value;
				AddIfSet(fields, "runId", run.runId);
				AddIfSet(fields, "runType", run.runType);
				AddIfSet(fields, "mainClassId", run.mainClassId);
				AddIfSet(fields, "subClassId", run.subClassId);
				fields.Add(Pair("mainClassLevel", run.mainClassLevel));
				fields.Add(Pair("subClassLevel", run.subClassLevel));
				fields.Add(Pair("mainChampionId", run.mainChampionId));
				fields.Add(Pair("subChampionId", run.subChampionId));
				fields.Add(Pair("battleIndex", run.battleIndex));
				fields.Add(Pair("ascensionLevel", run.ascensionLevel));
				fields.Add(Pair("isEndless", run.isEndless));
				AddIfSet(fields, "pyreHeartId", run.pyreHeartId);
				fields.Add(Pair("numRestartsUsedThisRun", run.numRestartsUsedThisRun));
				fields.Add(Pair("numUndosUsedThisRun", run.numUndosUsedThisRun));
			}
			return "{" + string.Join(",", fields) + "}";
		}

		private static void AddIfSet(List<string> fields, string name, string value)
		{
			if (value != null)
			{
				fields.Add(Pair(name, value));
			}
		}

		private static void AddIfSet(List<string> fields, string name, string[] values)
		{
			if (values != null)
			{
				// Each element goes through Quote, so a null element becomes JSON null; an empty
				// array gives "name":[].
				fields.Add(Quote(name) + ":[" + string.Join(",", Array.ConvertAll(values, Quote)) + "]");
			}
		}

		private static string Pair(string name, string value)
		{
			return Quote(name) + ":" + Quote(value);
		}

		private static string Pair(string name, int value)
		{
			// InvariantCulture keeps the digits and minus sign independent of the player's locale,
			// so -3 stays "-3".
			return Quote(name) + ":" + value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Pair(string name, bool value)
		{
			return Quote(name) + ":" + (value ? "true" : "false");
		}

		/// <summary>
		/// Internal so that Analytics can quote the common properties with the same escaping.
		/// </summary>
		internal static string Quote(string value)
		{
			if (value == null)
			{
				// An unquoted null, so a missing value is written as JSON null rather than the
				// string "null".
				return "null";
			}
			StringBuilder text = new StringBuilder("\"");
			foreach (char c in value)
			{
				switch (c)
				{
					case '"': text.Append("\\\""); break;
					case '\\': text.Append("\\\\"); break;
					case '\n': text.Append("\\n"); break;
					case '\r': text.Append("\\r"); break;
					case '\t': text.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							text.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							text.Append(c);
						}
						break;
				}
			}
			return text.Append('"').ToString();
		}
	}
}
