/*
 * Shows one relic's name and description as a list entry; Set fills both labels from the relic's
 * data and Clear empties them.
 */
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

	public void Set(RelicState data, int index)
	{
		RelicData relicData = data.GetRelicData();
		// Renames the GameObject after the relic data asset, so each entry can be told apart in
		// the scene hierarchy.
		name = relicData.name;
		nameLabel.SetTextSafe(relicData.GetName());
		descriptionLabel.SetTextSafe(relicData.GetDescription());
	}

	public void Clear()
	{
		nameLabel.SetTextSafe(string.Empty);
		descriptionLabel.SetTextSafe(string.Empty);
	}

	public void SetStatusEffectManager(StatusEffectManager manager)
	{
	}
}
