using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// An outpost location where dialogues take place, with the background shown behind them.
/// </summary>
public sealed class DialogueSlotData : GameData
{
	[SerializeField]
	private DialogueSlotType slotType;

	[SerializeField]
	private string backgroundId;

	[SerializeField]
	private AssetReferenceGameObject backgroundPrefabRef;

	public DialogueSlotType GetSlotType()
	{
		return slotType;
	}

	public string GetBackgroundId()
	{
		return backgroundId;
	}

	public AssetReferenceGameObject GetBackgroundPrefabRef()
	{
		return backgroundPrefabRef;
	}
}
