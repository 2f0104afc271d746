/*
 * Spawns monster units stored inside the played card, one per apply. On the first apply it builds
 * a shuffled list of (character data, card state) pairs from the card's boxed card states and
 * keeps it on the effect instance. Each apply pops one random pair, spawns that monster at the
 * self target's spawn point and then runs that card's replay-trigger effects on it. Once the list
 * is empty, TestEffect reports false, so the effect stops once every boxed unit is used.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;

[SearchWindowPath("Misc")]
public sealed class CardEffectUnboxJackInTheBoxUnitCard : CardEffectBase
{
	/// <summary>
	/// Null until the first apply; after that it only shrinks, losing one entry per successful
	/// spawn.
	/// </summary>
	private List<(CharacterData characterData, CardState cardState)> _boxedCharacterDatas;

	public override bool CanPlayAfterBossDead => false;

	public override bool CanApplyInPreviewMode => false;

	/// <summary>
	/// Returns null before the first apply has built the list.
	/// </summary>
	public IReadOnlyList<(CharacterData characterData, CardState cardState)> GetBoxedCharacterDatas()
	{
		return _boxedCharacterDatas;
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		// A null list means nothing has been built yet, so the base test decides; only a built,
		// empty list blocks the effect.
		if (_boxedCharacterDatas != null && _boxedCharacterDatas.Count == 0)
		{
			return false;
		}
		return base.TestEffect(cardEffectState, cardEffectParams, coreGameManagers);
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardManager cardManager = coreGameManagers.GetCardManager();
		RoomManager roomManager = coreGameManagers.GetRoomManager();
		MonsterManager monsterManager = coreGameManagers.GetMonsterManager();
		RelicManager relicManager = coreGameManagers.GetRelicManager();
		CombatManager combatManager = coreGameManagers.GetCombatManager();
		CardStateModifiers cardStateModifiers = cardEffectParams.playedCard?.GetCardStateModifiers();
		if (cardStateModifiers == null)
		{
			yield break;
		}
		// Built once per effect instance; later applies reuse and shrink the same list.
		if (_boxedCharacterDatas == null)
		{
			_boxedCharacterDatas = InitializeBoxedCharacterDatas(cardStateModifiers);
		}
		CharacterState selfTarget = cardEffectParams.selfTarget;
		SpawnPoint spawnPoint = selfTarget.GetSpawnPoint();
		if (spawnPoint == null)
		{
			yield break;
		}
		RoomState currentRoom = spawnPoint.GetRoomOwner();
		if (currentRoom == null)
		{
			yield break;
		}
		int roomIndex = currentRoom.GetRoomIndex();
		// The monster's room is selected first, then monster spawn positions are updated and the
		// spawn point is read again so the spawn uses the updated slot.
		yield return roomManager.GetRoomUI().SetSelectedRoom(roomIndex, scroll: false);
		currentRoom.UpdateSpawnPointPositions(Team.Type.Monsters);
		spawnPoint = selfTarget.GetSpawnPoint();
		int remainingSpawnPointCount = currentRoom.GetRemainingSpawnPointCount(Team.Type.Monsters);
		// The spawn-slot check runs before the pop, so no boxed unit is consumed when the room has
		// no free monster slot.
		if (remainingSpawnPointCount <= 0 || !IEnumerableUtility.TryPopRandomElement(_boxedCharacterDatas, RngId.Battle, out (CharacterData characterData, CardState cardState) unboxedCard))
		{
			yield break;
		}
		// Relic modifiers are applied to the card state before the monster is created from it.
		relicManager.ApplyCardStateModifiers(unboxedCard.cardState);
		CharacterState characterState = null;
		// The created character arrives through the callback; if it stays null, nothing further
		// runs.
		yield return monsterManager.CreateMonsterState(unboxedCard.characterData, unboxedCard.cardState, roomIndex, delegate(CharacterState characterStateValue)
		{
			characterState = characterStateValue;
		}, SpawnMode.SelectedSlot, spawnPoint);
		if (characterState == null)
		{
			yield break;
		}
		using (GenericPools.GetList<CardEffectState>(out var getResult))
		{
			foreach (CardEffectState effectState in unboxedCard.cardState.GetEffectStates())
			{
				// Only the spawned card's replay-trigger effects are collected and run, using the
				// new character and spawn point.
				if (effectState.GetCardEffect() is CardEffectReplayTrigger)
				{
					getResult.Add(effectState);
				}
			}
			if (getResult.Count > 0)
			{
				yield return combatManager.ApplyEffects(getResult, roomIndex, null, false, null, characterState, spawnPoint);
			}
			// Waits the configured delay between successive spawned units after each spawn.
			yield return CoreUtil.WaitForSecondsOrBreak(combatManager.ActiveTiming.RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay);
		}
	}

	private static List<(CharacterData characterData, CardState cardState)> InitializeBoxedCharacterDatas(CardStateModifiers cardStateModifiers)
	{
		// Works on a pooled copy of the boxed states, shuffles it with the battle RNG, and drops
		// cards that have no spawn character data.
		using (GenericPools.GetList<CardState>(out var result, cardStateModifiers.BoxedCardStates))
		{
			ListExtensions.Shuffle(result, RngId.Battle);
			List<(CharacterData, CardState)> list = new List<(CharacterData, CardState)>(result.Count);
			foreach (CardState item3 in result)
			{
				CharacterData spawnCharacterData = item3.GetSpawnCharacterData();
				if (spawnCharacterData != null)
				{
					(CharacterData, CardState) item = (spawnCharacterData, item3);
					list.Add(item);
				}
			}
			return list;
		}
	}

	public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		// The card text is the ability description built from the character data in the effect's
		// parameters.
		cardEffectState.GetParamCharacterData().GetCharacterCardText(out var cardTextAbilitiesDesc, cardEffectState.GetParentCardState(), relicManager, cardEffectState.SaveManager);
		return cardTextAbilitiesDesc;
	}
}
