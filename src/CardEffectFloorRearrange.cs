/*
 * Moves each target unit within its room to the first or last occupied slot of its team, then lets
 * the room manager react once to the new unit order.
 */
using System.Collections;

/// <summary>
/// Moves each target to the front of its floor (behind the last unit with the param bool); the units in
/// between close up behind it.
/// </summary>
[SearchWindowPath("Movement")]
public sealed class CardEffectFloorRearrange : CardEffectBase, ICardEffectChangesUnitPosition
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool),
				new PropDescription("To Back", "Move the targets to the back of the floor instead of the front")
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.targets.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		bool toBack = cardEffectState.GetParamBool();
		// The loop runs over a snapshot, so changes to the targets list during rearranging can't
		// break it.
		foreach (CharacterState target in cardEffectParams.targets.ToArray())
		{
			SpawnPoint spawnPoint = target != null ? target.GetSpawnPoint() : null;
			RoomState room = spawnPoint?.GetRoomOwner();
			// Targets that are null, have no spawn point or room, or are an outer train boss are
			// skipped.
			if (room == null || target.IsOuterTrainBoss())
			{
				continue;
			}
			Team.Type team = target.GetTeamType();
			// To the back means the last occupied slot of the unit's team: with 3 occupied slots
			// the index is 2. Otherwise the index is 0, the front.
			int toIndex = toBack ? room.GetSpawnPointsByTeamType(false).FindAll(point => point.GetSpawnPointTag() == team && point.GetCharacterState() != null).Count - 1 : 0;
			// The unit's own slot index is the source. Positions are updated right away so the
			// next target sees the new order.
			room.RearrangeCharacter(team, spawnPoint.GetIndexInRoom(), toIndex);
			room.UpdateSpawnPointPositions(team, -1, true);
		}
		// Runs once, after all targets have moved.
		yield return coreGameManagers.GetRoomManager().HandleRoomUnitOrderPossiblyChanged();
	}
}
