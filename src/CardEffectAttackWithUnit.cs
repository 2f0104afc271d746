/*
 * Makes each target unit take an immediate turn, optionally only the units that carry equipment.
 * Every turn uses the room index of the first target. Outside preview mode it then collects every
 * monster and hero in that room and runs the foreground move animations once, after all turns are
 * done.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public class CardEffectAttackWithUnit : CardEffectBase
{
	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CombatManager combatManager = coreGameManagers.GetCombatManager();
		MonsterManager monsterManager = coreGameManagers.GetMonsterManager();
		HeroManager heroManager = coreGameManagers.GetHeroManager();
		bool requireEquipment = cardEffectState.GetParamBool();
		// An empty target list, or a first target with no room, ends the coroutine before any turn
		// runs.
		if (cardEffectParams.targets.Count == 0)
		{
			yield break;
		}
		RoomState room = cardEffectParams.targets[0].GetCurrentRoom(false);
		if (room == null)
		{
			yield break;
		}
		foreach (CharacterState target in cardEffectParams.targets)
		{
			if (!requireEquipment || target.GetHasEquipment())
			{
				yield return combatManager.RunUnitTurn(target, monsterManager, heroManager, room.GetRoomIndex(), false);
			}
		}
		if (coreGameManagers.GetSaveManager().PreviewMode)
		{
			yield break;
		}
		TargetHelper.AttackInfo attackInfo = new TargetHelper.AttackInfo();
		room.AddCharactersToList(attackInfo.othersInRoom, Team.Type.Monsters | Team.Type.Heroes, false, true);
		yield return combatManager.DoForegroundMoveAnimations(attackInfo);
		yield break;
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool),
				new PropDescription("Require Equipment", "", null)
			}
		};
	}
}
