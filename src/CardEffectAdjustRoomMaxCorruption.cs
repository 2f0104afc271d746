/*
 * Raises the selected room's maximum corruption by the effect's integer parameter and leaves its
 * current corruption unchanged. TestEffect accepts only a room that exists and is not the pyre
 * room. ApplyEffect then locks room scrolling, focuses that room, applies the change, waits the
 * configured post-fire delay and unlocks scrolling, in that order. The effect cannot be played
 * after the boss dies, in preview mode or in the engine room.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

[SearchWindowPath("Corruption")]
public sealed class CardEffectAdjustRoomMaxCorruption : CardEffectBase
{
	public override bool CanPlayAfterBossDead
	{
		get
		{
			return false;
		}
	}

	public override bool CanApplyInPreviewMode
	{
		get
		{
			return false;
		}
	}

	public override bool CanPlayInEngineRoom
	{
		get
		{
			return false;
		}
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Corruption Amount", "", null)
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		RoomState room = coreGameManagers.GetRoomManager().GetRoom(cardEffectParams.selectedRoom);
		return room != null && !room.GetIsPyreRoom();
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		RoomManager roomManager = coreGameManagers.GetRoomManager();
		RoomUI roomUI = roomManager.GetRoomUI();
		RoomState roomState = roomManager.GetRoom(cardEffectParams.selectedRoom);
		cardEffectState.GetTargetTeamType();
		int paramInt = cardEffectState.GetParamInt();
		// Scrolling stays disabled across the yields below and is turned back on only at the end
		// of the coroutine.
		roomUI.DisableScrolling();
		yield return roomUI.SetSelectedRoom(cardEffectParams.selectedRoom, false);
		// The current corruption is passed back unchanged, so only the cap moves. For example, a
		// max of 5 with ParamInt 2 becomes 7, and a negative ParamInt lowers the cap.
		yield return roomState.AdjustCorruption(coreGameManagers.GetCombatManager(), coreGameManagers.GetRelicManager(), roomState.GetCurrentCorruption(), roomState.GetMaxCorruption() + paramInt);
		yield return CoreUtil.WaitForSecondsOrBreak(coreGameManagers.GetSaveManager().GetActiveTiming().CharacterTriggerPostFire);
		roomUI.EnableScrolling();
		yield break;
	}
}
