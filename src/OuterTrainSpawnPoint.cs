/*
 * A spawn point that reports itself as outside the train. Its position is its local position, and
 * it holds a spawn point UI that callers assign through SetSpawnPointUI and read back.
 */
using System;

using UnityEngine;

[Serializable]
public sealed class OuterTrainSpawnPoint : SpawnPoint
{
	public const int IndexInRoom = int.MaxValue;

	Transform _parent;
	SpawnPointUI _spawnPointUI;

    public override bool IsOutsideTrain => true;

    public override Vector3 GetPosition()
	{
		return GetLocalPosition();
	}

	public override Transform GetParent()
	{
		return _parent;
	}

	public SpawnPointUI GetSpawnPointUI()
	{
		return _spawnPointUI;
	}

	public void SetLocalPosition(Vector3 v)
	{
		base.SetLocalPosition( v );
	}

	public void SetSpawnPointUI(SpawnPointUI ui)
	{
		_spawnPointUI = ui;
	}
}
