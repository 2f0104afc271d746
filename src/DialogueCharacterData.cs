using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A character who speaks in dialogues; the asset name, without its "DialogueCharacter_" prefix,
/// is the speaker id the phrases use.
/// </summary>
public sealed class DialogueCharacterData : GameData
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	private AssetReferenceGameObject visualPrefabRef;

	public string GetNameKey()
	{
		return nameKey;
	}

	public AssetReferenceGameObject GetVisualPrefabRef()
	{
		return visualPrefabRef;
	}
}
