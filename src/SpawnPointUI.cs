using UnityEngine;

/// <summary>
/// A slot in a room on screen, tied to the spawn point it shows; a target validator lights it up
/// when the selected card can be dropped there.
/// </summary>
public class SpawnPointUI : MonoBehaviour
{
	private SpawnPoint parentSpawnPoint;

	public SpawnPoint GetParentSpawnPoint()
	{
		return parentSpawnPoint;
	}

	public void SetParentSpawnPoint(SpawnPoint spawnPoint)
	{
		parentSpawnPoint = spawnPoint;
	}

	public void SetHighlightEnabled(bool enabled, Color color)
	{
	}
}
