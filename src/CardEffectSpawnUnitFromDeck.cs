/*
 * Card effect that spawns a random non-champion unit card, taken from the draw and discard piles,
 * into the front of the selected room, then discards that card as if it had been played.
 * TestEffect builds the candidate list in toProcessCards and ApplyEffect picks from it, so
 * TestEffect must run first on the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[SearchWindowPath("Units")]
public sealed class CardEffectSpawnUnitFromDeck : CardEffectBase
{
	/// <summary>
	/// Rebuilt on each TestEffect call; ApplyEffect shuffles it and takes the first entry.
	/// </summary>
	private List<CardState> toProcessCards = new List<CardState>();

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public override bool CanApplyInPreviewMode => false;

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		toProcessCards.Clear();
		foreach (CardState item in coreGameManagers.GetCardManager().GetDrawPile())
		{
			if (item.IsSpawnerCard() && !item.IsChampionCard())
			{
				toProcessCards.Add(item);
			}
		}
		foreach (CardState item2 in coreGameManagers.GetCardManager().GetDiscardPile())
		{
			if (item2.IsSpawnerCard() && !item2.IsChampionCard())
			{
				toProcessCards.Add(item2);
			}
		}
		if (toProcessCards.Count <= 0)
		{
			Log.Warning(LogGroups.Gameplay, "Could not find a unit card to spawn for CardEffectSpawnUnitFromDeck");
			return false;
		}
		// With candidates present, success depends only on room capacity at the drop location,
		// with the same slot fallback of played card size, configured character size, then 1.
		return coreGameManagers.GetMonsterManager().GetCanSpawnMonster(roomIndex: cardEffectParams.selectedRoom, spawnPoint: cardEffectParams.dropLocation, slotsNeeded: cardEffectParams.playedCard?.GetSize() ?? cardEffectState.GetParamCharacterData()?.GetSize() ?? 1, echoIfModifierFails: false);
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardManager cardManager = coreGameManagers.GetCardManager();
		RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		if (selectedRoom == null)
		{
			Log.Warning(LogGroups.Gameplay, "Could not find a room to use for spawning unit in CardEffectSpawnUnitFromDeck");
			yield break;
		}
		// Shuffling with the card draw generator and taking index 0 picks one candidate at random.
		toProcessCards.Shuffle(RngId.CardDraw);
		CardState spawnableUnitCard = toProcessCards[0];
		CharacterState createdUnit = null;
		yield return coreGameManagers.GetMonsterManager().CreateMonsterState(spawnableUnitCard.GetSpawnCharacterData(), spawnableUnitCard, selectedRoom.GetRoomIndex(), delegate(CharacterState spawnedCharacter)
		{
			createdUnit = spawnedCharacter;
		}, SpawnMode.FrontSlot, null, null, false, null, null, null, false, null, true);
		// Only a successful spawn moves the card: it is discarded as played, linked to the
		// summoned unit, and marked drawable again.
		if (!(createdUnit == null))
		{
			yield return cardManager.DiscardCard(new CardManager.DiscardCardParams
			{
				discardCard = spawnableUnitCard,
				wasPlayed = true,
				characterSummoned = createdUnit
			});
			cardManager.SetCardIsDrawable(spawnableUnitCard, true);
		}
	}
}
