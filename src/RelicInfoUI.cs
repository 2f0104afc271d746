using TMPro;
using UnityEngine;

/// <summary>
/// A relic's name and description, one in a list.
/// </summary>
public class RelicInfoUI : MonoBehaviour, IDataView<RelicState>
{
	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private TextMeshProUGUI descriptionLabel;

	private RelicState relicState;
	private StatusEffectManager statusEffectManager;

	public void Set(RelicState data, int index)
	{
		relicState = data;
		RelicData relicData = data.GetRelicData();
		name = relicData.name;
		nameLabel.SetTextSafe(relicData.GetName());
		descriptionLabel.SetTextSafe(relicData.GetDescription());
	}

	public void Clear()
	{
		relicState = null;
		nameLabel.SetTextSafe(string.Empty);
		descriptionLabel.SetTextSafe(string.Empty);
	}

	/// <summary>
	/// The status effects named in the relic's tooltips are looked up here.
	/// </summary>
	public void SetStatusEffectManager(StatusEffectManager manager)
	{
		statusEffectManager = manager;
	}
}
