using UnityEngine;

/// <summary>
/// The JSON of a run as it was last written, the base a replay-only save patches the replay into.
/// </summary>
public sealed class SaveDataJson
{
	private string json;

	public string Json => json;

	public void Set(string setJson)
	{
		json = setJson;
	}

	public void Set(SaveData saveData)
	{
		json = saveData != null ? JsonUtility.ToJson(saveData) : null;
	}

	public bool IsValid()
	{
		return !string.IsNullOrEmpty(json);
	}
}
