using System;
using UnityEngine;

/// <summary>
/// A unit subtype, known by its key (for example "SubtypesData_Imp"); the key also names its
/// localized text.
/// </summary>
[Serializable]
public sealed class SubtypeData
{
	public const string NoneKey = "SubtypesData_None";

	public static readonly SubtypeData None = new SubtypeData(NoneKey);

	[SerializeField]
	private string key = NoneKey;

	private SubtypeData(string key)
	{
		this.key = key;
	}

	public string Key => key;

	public bool IsNone => string.IsNullOrEmpty(key) || key == NoneKey;

	public bool IsChampion => key == "SubtypesData_Champion";

	public bool IsImp => key == "SubtypesData_Imp";

	public bool IsDemon => key == "SubtypesData_Demon";

	public bool IsDragon => key == "SubtypesData_Dragon";

	public bool IsTreasureCollector => key == "SubtypesData_TreasureCollector";

	public string LocalizedName => key.Localize();

	public bool IsMorsel()
	{
		return key == "SubtypesData_Morsel";
	}
}
