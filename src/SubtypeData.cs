using System;
using UnityEngine;

/// <summary>
/// A unit subtype, known by its key (for example "SubtypesData_Imp"); the key also names its
/// localized text. Two subtypes with the same key are equal.
/// </summary>
[Serializable]
public sealed class SubtypeData
{
	public const string NoneKey = "SubtypesData_None";

	public static readonly SubtypeData None = new SubtypeData(NoneKey);

	[SerializeField]
	private string key = NoneKey;

	/// <summary>
	/// Used when the data is read, so that a subtype without a key is None.
	/// </summary>
	private SubtypeData()
	{
	}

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

	public override bool Equals(object obj)
	{
		return obj is SubtypeData other && other.key == key;
	}

	public override int GetHashCode()
	{
		return key != null ? key.GetHashCode() : 0;
	}
}
