using System;
using System.Collections.Generic;
using System.IO;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.Analytics
{
	/// <summary>
	/// The analytics session. Init starts tracking: events are queued and, on the next Update, stamped with the
	/// session's common properties and recorded: logged, kept in Recorded, and appended as one JSON line each to
	/// analytics.jsonl under the persistent data path. InitNone (tracking off) drops every event.
	/// </summary>
	public static class Analytics
	{
		private static readonly Queue<IAnalyticsEvent> pending = new Queue<IAnalyticsEvent>();
		private static readonly List<string> recorded = new List<string>();
		private static bool none;
		private static AnalyticsEvent.CommonProperties commonProperties;

		static Analytics()
		{
			Application.quitting += EndSession;
		}

		public static bool Initialized { get; private set; }

		/// <summary>
		/// The records written this session, one JSON object each.
		/// </summary>
		public static IReadOnlyList<string> Recorded
		{
			get { return recorded; }
		}

		public static void Init()
		{
			none = false;
			Initialized = true;
			pending.Clear();
		}

		public static void InitNone()
		{
			none = true;
			Initialized = false;
			pending.Clear();
		}

		public static bool IsNone()
		{
			return none;
		}

		public static void SetCommonProperties(AnalyticsEvent.CommonProperties properties)
		{
			commonProperties = properties;
		}

		public static void Track(IAnalyticsEvent analyticsEvent)
		{
			if (analyticsEvent == null || none || !Initialized)
			{
				return;
			}
			pending.Enqueue(analyticsEvent);
		}

		public static void Update()
		{
			while (pending.Count > 0)
			{
				Record(pending.Dequeue());
			}
		}

		/// <summary>
		/// The session ends with the application: what is queued is recorded, and the next Init starts anew.
		/// </summary>
		private static void EndSession()
		{
			Update();
			recorded.Clear();
			none = false;
			Initialized = false;
			commonProperties = default;
		}

		private static void Record(IAnalyticsEvent analyticsEvent)
		{
			string json = analyticsEvent.ToJson();
			string producer = "\"producerType\":" + AnalyticsEvent.Quote(commonProperties.producerType.ToString())
				+ ",\"buildNumber\":" + AnalyticsEvent.Quote(commonProperties.buildNumber)
				+ ",\"producerId\":" + AnalyticsEvent.Quote(commonProperties.producerId);
			string record = "{" + producer + "," + json.Substring(1);
			recorded.Add(record);
			Log.Info(LogGroups.Analytics, "Tracked " + analyticsEvent.EventName + " " + record);
			try
			{
				File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.jsonl"), record + "\n");
			}
			catch (IOException ex)
			{
				Log.Warning(LogGroups.Analytics, "Could not write the analytics record: " + ex.Message);
			}
		}
	}
}
