using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A conversation shown on the dialogue screen: its phrases in order, the characters and
/// backgrounds it uses and the outpost slot it belongs to.
/// </summary>
[CreateAssetMenu(fileName = "DialogueData", menuName = "Hades/DialogueData", order = 2114)]
public sealed class DialogueData : GameData, IAddressableAssetOwner
{
	[Serializable]
	public sealed class Phrase
	{
		[SerializeField]
		private string speakerId;

		[SerializeField]
		[LocalizedTextKey(false, true)]
		private string textKey;

		[SerializeField]
		private List<DialogueCommand> commands = new List<DialogueCommand>();

		public string GetSpeakerId()
		{
			return speakerId;
		}

		public string GetLocalizedText()
		{
			return string.IsNullOrEmpty(textKey) ? string.Empty : textKey.Localize();
		}

		public List<DialogueCommand> GetCommands()
		{
			return commands;
		}
	}

	[SerializeField]
	private DialogueSlotData slot;

	[SerializeField]
	private List<Phrase> phrases = new List<Phrase>();

	[SerializeField]
	private List<DialogueCharacterData> referencedCharacterDatas = new List<DialogueCharacterData>();

	[SerializeField]
	private List<DialogueSlotData> referencedSlotDatas = new List<DialogueSlotData>();

	public DialogueSlotData GetSlot()
	{
		return slot;
	}

	public List<Phrase> GetPhrases()
	{
		return phrases;
	}

	public List<DialogueCharacterData> GetReferencedCharacterDatas()
	{
		return referencedCharacterDatas;
	}

	public List<DialogueSlotData> GetReferencedSlotDatas()
	{
		return referencedSlotDatas;
	}

	public string GetAssetKey()
	{
		return name;
	}

	/// <summary>
	/// The visuals of the characters and the backgrounds of the slots the dialogue uses.
	/// </summary>
	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		foreach (DialogueCharacterData character in referencedCharacterDatas)
		{
			if (character != null && character.GetVisualPrefabRef() != null)
			{
				addressableAssets.Add(character.GetVisualPrefabRef());
			}
		}
		foreach (DialogueSlotData slotData in referencedSlotDatas)
		{
			if (slotData != null && slotData.GetBackgroundPrefabRef() != null)
			{
				addressableAssets.Add(slotData.GetBackgroundPrefabRef());
			}
		}
	}
}
