using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The run's recorded actions and its undo and restart counts, saved with the run. Entries since
/// the current battle started can still be taken back; winning the battle makes them final.
/// </summary>
[Serializable]
public sealed class ReplayData
{
	/// <summary>
	/// An entry as saved: its type and class name, and the entry's own JSON.
	/// </summary>
	[Serializable]
	private sealed class StoredEntry
	{
		public ReplayEntryType entryType;
		public string className;
		public string json;
	}

	private const string SaveDataFieldName = "replayData";

	[SerializeField]
	private List<StoredEntry> entries = new List<StoredEntry>();

	[SerializeField]
	[Tooltip("Entries before this index belong to battles already won.")]
	private int battleStartIndex;

	[SerializeField]
	private int skipToActionIndex;

	[SerializeField]
	private int undosUsedThisTurn;

	[SerializeField]
	private int undosUsedThisRun;

	[SerializeField]
	private int restartsUsedThisBattle;

	[SerializeField]
	private int restartsUsedThisRun;

	public void AddEntry(ReplayEntry entry)
	{
		entries.Add(new StoredEntry
		{
			entryType = entry.GetEntryType(),
			className = entry.GetType().Name,
			json = JsonUtility.ToJson(entry)
		});
	}

	/// <summary>
	/// Takes back the latest entry of the type still open in this battle, if any.
	/// </summary>
	public void RemoveLastEntry(ReplayEntryType entryType)
	{
		for (int i = entries.Count - 1; i >= battleStartIndex; i--)
		{
			if (entries[i].entryType == entryType)
			{
				entries.RemoveAt(i);
				return;
			}
		}
	}

	public void Clear()
	{
		entries.Clear();
		battleStartIndex = 0;
		skipToActionIndex = 0;
		undosUsedThisTurn = 0;
		undosUsedThisRun = 0;
		restartsUsedThisBattle = 0;
		restartsUsedThisRun = 0;
	}

	/// <summary>
	/// The battle was won: its entries become final.
	/// </summary>
	public void FinalizeBattleReplayEntries()
	{
		battleStartIndex = entries.Count;
	}

	/// <summary>
	/// The battle starts over from the save: the entries of the unfinished battle are dropped.
	/// </summary>
	public void RevertAndSaveBattleReplayEntries()
	{
		if (battleStartIndex < entries.Count)
		{
			entries.RemoveRange(battleStartIndex, entries.Count - battleStartIndex);
		}
	}

	/// <summary>
	/// The number of actions recorded in the current battle.
	/// </summary>
	public int GetActionIndex()
	{
		return entries.Count - battleStartIndex;
	}

	/// <summary>
	/// When the battle is replayed, actions before this index are played without being shown.
	/// </summary>
	public void SetSkipToActionIndex(int actionIndex)
	{
		skipToActionIndex = actionIndex;
	}

	public void SetUndosUsedThisTurn(int count)
	{
		undosUsedThisTurn = count;
	}

	public void DecrementUndosUsedThisTurn()
	{
		undosUsedThisTurn = Mathf.Max(0, undosUsedThisTurn - 1);
	}

	public int GetNumUndosUsedThisRun()
	{
		return undosUsedThisRun;
	}

	public void SetRestartsUsedThisBattle(int count)
	{
		restartsUsedThisBattle = count;
	}

	public int GetNumRestartsUsedThisBattle()
	{
		return restartsUsedThisBattle;
	}

	public void IncrementRestartsUsedThisRun()
	{
		restartsUsedThisRun++;
	}

	public int GetNumRestartsUsedThisRun()
	{
		return restartsUsedThisRun;
	}

	/// <summary>
	/// The saved run's JSON with its replay replaced by this one; empty when there is no saved
	/// JSON or it holds no replay.
	/// </summary>
	public string InsertIntoSaveDataJson(SaveDataJson lastSavedJson)
	{
		if (lastSavedJson == null || !lastSavedJson.IsValid())
		{
			return string.Empty;
		}
		string json = lastSavedJson.Json;
		string key = "\"" + SaveDataFieldName + "\":";
		int keyIndex = json.IndexOf(key, StringComparison.Ordinal);
		if (keyIndex < 0)
		{
			return string.Empty;
		}
		int valueStart = keyIndex + key.Length;
		while (valueStart < json.Length && char.IsWhiteSpace(json[valueStart]))
		{
			valueStart++;
		}
		int valueEnd = FindObjectEnd(json, valueStart);
		if (valueEnd < 0)
		{
			return string.Empty;
		}
		return json.Substring(0, valueStart) + JsonUtility.ToJson(this) + json.Substring(valueEnd + 1);
	}

	/// <summary>
	/// The index of the brace closing the JSON object that starts at start, or -1.
	/// </summary>
	private static int FindObjectEnd(string json, int start)
	{
		if (start >= json.Length || json[start] != '{')
		{
			return -1;
		}
		int depth = 0;
		bool inString = false;
		for (int i = start; i < json.Length; i++)
		{
			char c = json[i];
			if (inString)
			{
				if (c == '\\')
				{
					i++;
				}
				else if (c == '"')
				{
					inString = false;
				}
			}
			else if (c == '"')
			{
				inString = true;
			}
			else if (c == '{')
			{
				depth++;
			}
			else if (c == '}' && --depth == 0)
			{
				return i;
			}
		}
		return -1;
	}
}
