using System;
using System.Collections;
using LansaLix.Logging;

/// <summary>
/// The plan of a boss outside the train: it decides the room it moves to next, one floor up at a
/// time towards the pyre, and moves there when its action comes.
/// </summary>
public class BossState
{
	[Flags]
	public enum AttackPhase
	{
		None = 0,
		Default = 1,
		Relentless = 2
	}

	private readonly CharacterState boss;
	private readonly BossActionData actionData;
	private BossActionState nextAction;

	public BossState(CharacterState boss, BossActionData actionData)
	{
		this.boss = boss;
		this.actionData = actionData;
	}

	public BossActionData GetActionData()
	{
		return actionData;
	}

	/// <summary>
	/// Relentless while the boss carries the relentless status, fighting its way through the train.
	/// </summary>
	public AttackPhase GetCurrentAttackPhase()
	{
		return boss != null && boss.HasStatusEffect("relentless") ? AttackPhase.Relentless : AttackPhase.Default;
	}

	public void DecideInitialAction(RoomManager roomManager)
	{
		DecideAction(roomManager);
	}

	public void DecideNextAction(RoomManager roomManager)
	{
		DecideAction(roomManager);
	}

	private void DecideAction(RoomManager roomManager)
	{
		int currentRoomIndex = boss.GetCurrentRoomIndex();
		// The true final boss already stands outside every floor (HeroManager).
		if (roomManager == null || currentRoomIndex < 0 || boss.IsTrueFinalBoss())
		{
			nextAction = null;
			return;
		}
		int targetRoomIndex = Math.Min(currentRoomIndex + 1, roomManager.GetNumRooms() - 1);
		nextAction = new BossActionState(targetRoomIndex);
	}

	public BossActionState GetNextBossAction()
	{
		return nextAction;
	}

	/// <summary>
	/// Moves the boss to the room of its planned action.
	/// </summary>
	public IEnumerator PerformBossAction(CharacterState actingBoss, CombatManager combatManager, CardState spawnerCard)
	{
		BossActionState action = nextAction;
		nextAction = null;
		AllGameManagers allGameManagers = AllGameManagers.Instance;
		RoomManager roomManager = allGameManagers != null ? allGameManagers.GetRoomManager() : null;
		if (action == null || roomManager == null || actingBoss == null || actingBoss.IsDead)
		{
			yield break;
		}
		RoomState toRoom = roomManager.GetRoom(action.GetTargetRoomIndex());
		SpawnPoint oldSpawnPoint = actingBoss.GetSpawnPoint();
		if (toRoom == null || !toRoom.IsRoomEnabled() || (oldSpawnPoint != null && oldSpawnPoint.GetRoomOwner() == toRoom))
		{
			yield break;
		}
		SpawnPoint newSpawnPoint = toRoom.GetOuterTrainSpawnPoint();
		Log.Info(LogGroups.Gameplay, $"BossState: {actingBoss} moves to room {toRoom.GetRoomIndex()}");
		actingBoss.SetSpawnPoint(newSpawnPoint, true);
		yield return actingBoss.OnCharacterAscend(actingBoss.GetBalanceData().GetAnimationTimingData(), oldSpawnPoint, newSpawnPoint, roomManager.GetRoomUI());
	}
}
