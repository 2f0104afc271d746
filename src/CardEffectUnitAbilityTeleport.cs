/*
 * Moves the unit that activated the ability, or else the self target, to the dropped spawn point
 * by reusing CardEffectBump. The signed room distance becomes the bump amount. The targets list
 * holds just the unit while the bump runs and is then restored. TestEffect and ApplyEffect check
 * the same four conditions.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A unit ability: moves the unit that uses it to the spawn point the ability is dropped on.
/// </summary>
[SearchWindowPath("Movement")]
public sealed class CardEffectUnitAbilityTeleport : CardEffectBase, ICardEffectChangesUnitPosition
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		CharacterState unit = GetUnit(cardEffectParams);
		return unit != null && cardEffectParams.dropLocation != null && cardEffectParams.dropLocation.GetRoomOwner() != null && unit.GetCurrentRoom() != null;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CharacterState unit = GetUnit(cardEffectParams);
		SpawnPoint goal = cardEffectParams.dropLocation;
		if (unit == null || goal == null || goal.GetRoomOwner() == null || unit.GetCurrentRoom() == null)
		{
			yield break;
		}
		// Goal room index minus current room index: a unit in room 1 with a goal in room 3 gives
		// 2, and a goal in room 0 gives -1.
		int bumpAmount = goal.GetRoomOwner().GetRoomIndex() - unit.GetCurrentRoom().GetRoomIndex();
		// The targets are copied out and put back after the bump, so the bump acts only on the
		// unit while the caller's list ends up as it was.
		List<CharacterState> targets = new List<CharacterState>(cardEffectParams.targets);
		cardEffectParams.targets.Clear();
		cardEffectParams.targets.Add(unit);
		yield return CardEffectBump.Bump(cardEffectState, cardEffectParams, coreGameManagers, bumpAmount, goal);
		cardEffectParams.targets.Clear();
		cardEffectParams.targets.AddRange(targets);
	}

	private static CharacterState GetUnit(CardEffectParams cardEffectParams)
	{
		return cardEffectParams.characterThatActivatedAbility ?? cardEffectParams.selfTarget;
	}
}
