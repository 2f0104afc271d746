using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A relic: its name, description and icons, and the relic effects it brings into play. The kinds
/// of relics (collectable, covenant, enhancer, mutator, sin...) derive from it.
/// </summary>
[CreateAssetMenu(fileName = "RelicData", menuName = "Hades/RelicData", order = 2201)]
public class RelicData : GameData
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string descriptionKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string relicActivatedKey;

	[SerializeField]
	private Sprite icon;

	[SerializeField]
	private Sprite iconSmall;

	[SerializeField]
	private bool disallowedInPlacementPhase;

	[SerializeField]
	private List<RelicEffectData> effects = new List<RelicEffectData>();

	public bool DisallowedInPlacementPhase => disallowedInPlacementPhase;

	public string GetAssetKey()
	{
		return name;
	}

	public string GetName()
	{
		return nameKey.Localize();
	}

	public string GetDescription()
	{
		return descriptionKey.Localize();
	}

	public string GetRelicActivatedKey()
	{
		return relicActivatedKey;
	}

	public Sprite GetIcon()
	{
		return icon;
	}

	public Sprite GetIconSmall()
	{
		return iconSmall != null ? iconSmall : icon;
	}

	public List<RelicEffectData> GetEffects()
	{
		return effects;
	}
}
