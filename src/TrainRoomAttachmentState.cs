using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Something fitted to a room of the train (from a train room attachment card). It gives its card
/// upgrade to every unit standing in the room, and takes it back when the unit leaves.
/// </summary>
public class TrainRoomAttachmentState
{
	private readonly CardUpgradeData upgradeData;
	private readonly string roomDefinitionKey;
	private readonly Dictionary<CharacterState, CardUpgradeState> appliedUpgrades = new Dictionary<CharacterState, CardUpgradeState>();

	public TrainRoomAttachmentState(CardUpgradeData upgradeData, string roomDefinitionKey)
	{
		this.upgradeData = upgradeData;
		this.roomDefinitionKey = roomDefinitionKey;
	}

	/// <summary>
	/// Names the attachment in the damage its removal records on an upgrade.
	/// </summary>
	public string GetRoomDefinitionKey()
	{
		return roomDefinitionKey;
	}

	public CardUpgradeData GetUpgradeData()
	{
		return upgradeData;
	}

	public IEnumerator UpdateAffectedCharacters(List<CharacterState> charactersInRoom)
	{
		foreach (CharacterState character in new List<CharacterState>(appliedUpgrades.Keys))
		{
			if (character == null || character.IsDestroyed || !charactersInRoom.Contains(character))
			{
				yield return RemoveFrom(character);
			}
		}
		foreach (CharacterState character in charactersInRoom)
		{
			yield return ApplyTo(character);
		}
	}

	/// <summary>
	/// A unit spawning in the room gets the upgrade once the spawn has settled.
	/// </summary>
	public IEnumerator OnCharacterSpawned(CharacterState character, bool afterSpawn)
	{
		if (afterSpawn)
		{
			yield return ApplyTo(character);
		}
	}

	public IEnumerator RemoveFromAll()
	{
		foreach (CharacterState character in new List<CharacterState>(appliedUpgrades.Keys))
		{
			yield return RemoveFrom(character);
		}
	}

	private IEnumerator ApplyTo(CharacterState character)
	{
		if (character == null || upgradeData == null || appliedUpgrades.ContainsKey(character))
		{
			yield break;
		}
		CardUpgradeState upgradeState = new CardUpgradeState();
		upgradeState.Setup(upgradeData);
		appliedUpgrades.Add(character, upgradeState);
		yield return character.ApplyCardUpgrade(upgradeState, sourceTrainRoomAttachment: this);
	}

	private IEnumerator RemoveFrom(CharacterState character)
	{
		if (!appliedUpgrades.TryGetValue(character, out CardUpgradeState upgradeState))
		{
			yield break;
		}
		appliedUpgrades.Remove(character);
		if (character != null && !character.IsDestroyed)
		{
			yield return character.RemoveCardUpgrade(upgradeState, sourceTrainRoomAttachment: this);
		}
	}
}
