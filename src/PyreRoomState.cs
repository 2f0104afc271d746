using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// The top room of the train, where the pyre heart stands. The heroes that reach it attack the pyre.
/// </summary>
public sealed class PyreRoomState : RoomState
{
	private CharacterState pyreHeart;

	public override bool GetIsPyreRoom()
	{
		return true;
	}

	public CharacterState GetPyreHeart()
	{
		return pyreHeart;
	}

	/// <summary>
	/// Places the run's pyre heart in the front monster point, with the pyre's health: what it loses
	/// the pyre loses. A relic that overrides the pyre heart wins over the one the run started with.
	/// </summary>
	public IEnumerator CreatePyreHeart()
	{
		AllGameManagers allGameManagers = AllGameManagers.Instance;
		SaveManager saveManager = allGameManagers != null ? allGameManagers.GetSaveManager() : null;
		MonsterManager monsterManager = allGameManagers != null ? allGameManagers.GetMonsterManager() : null;
		if (saveManager == null || monsterManager == null)
		{
			Log.Error(LogGroups.Gameplay, "PyreRoomState: no save or monster manager to create the pyre heart with");
			yield break;
		}

		CharacterData pyreHeartData = GetPyreHeartData(saveManager);
		if (pyreHeartData == null)
		{
			Log.Error(LogGroups.Gameplay, "PyreRoomState: the run names no pyre heart");
			yield break;
		}

		if (pyreHeart != null && !pyreHeart.IsDestroyed)
		{
			yield break;
		}
		yield return monsterManager.CreateMonsterState(pyreHeartData, null, GetRoomIndex(), character =>
		{
			pyreHeart = character;
			pyreHeart.SetPyreHeart(null);
			pyreHeart.SetHealth(saveManager.GetTowerHP(), saveManager.GetMaxTowerHP());
			pyreHeart.AddHpChangedListener(allGameManagers.GetCombatManager().AttackTower);
		}, SpawnMode.SelectedSlot, GetMonsterPoint(0));
	}

	private static CharacterData GetPyreHeartData(SaveManager saveManager)
	{
		foreach (RelicState relicState in saveManager.GetAllRelics())
		{
			foreach (RelicEffectOverridePyreHeart overrideEffect in relicState.GetEffectsOfType<RelicEffectOverridePyreHeart>())
			{
				if (overrideEffect.TryGetCharacterData(out CharacterData overrideData))
				{
					return overrideData;
				}
			}
		}
		string pyreCharacterId = saveManager.ActiveSaveData != null ? saveManager.ActiveSaveData.GetStartingConditions().PyreCharacterId : null;
		CharacterData pyreHeartData = string.IsNullOrEmpty(pyreCharacterId) ? null : saveManager.GetAllGameData().FindCharacterData(pyreCharacterId);
		return pyreHeartData != null ? pyreHeartData : saveManager.GetDefaultPyreCharacterData();
	}

	/// <summary>
	/// The pyre's attack while its heart lives.
	/// </summary>
	public bool TryGetPyreAttack(out int pyreAttack)
	{
		if (pyreHeart == null || pyreHeart.IsDead)
		{
			pyreAttack = 0;
			return false;
		}
		pyreAttack = pyreHeart.GetAttackDamage();
		return true;
	}

	/// <summary>
	/// Plays the pyre's end, then calls onComplete (the game is lost).
	/// </summary>
	public IEnumerator ShowPyreDestruction(CameraControls gameCamera, RoomManager roomManager, Action onComplete)
	{
		Log.Info(LogGroups.Gameplay, "PyreRoomState: the pyre is destroyed");
		if (pyreHeart != null)
		{
			pyreHeart.SetVisible(false);
		}
		yield return null;
		onComplete?.Invoke();
	}
}
