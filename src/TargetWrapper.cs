using UnityEngine;

/// <summary>
/// One thing a card can be aimed at: a unit, or an empty place (a spawn point's UI).
/// </summary>
public class TargetWrapper
{
	private CharacterState paramCharacterState;
	private SpawnPointUI paramSpawnPointUI;

	public void SetParamCharacterState(CharacterState characterState)
	{
		paramCharacterState = characterState;
	}

	public CharacterState GetParamCharacterState()
	{
		return paramCharacterState;
	}

	public void SetParamSpawnPointUI(SpawnPointUI spawnPointUI)
	{
		paramSpawnPointUI = spawnPointUI;
	}

	public SpawnPointUI GetParamSpawnPointUI()
	{
		return paramSpawnPointUI;
	}

	public Vector3 GetTargetWorldPosition()
	{
		if (paramCharacterState != null)
		{
			return paramCharacterState.transform.position;
		}
		if (paramSpawnPointUI != null)
		{
			return paramSpawnPointUI.transform.position;
		}
		return Vector3.zero;
	}
}
