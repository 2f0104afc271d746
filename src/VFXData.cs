using UnityEngine;

/// <summary>
/// Settings carried by a VFX prefab's effect object.
/// </summary>
public sealed class VFXData : MonoBehaviour
{
	/// <summary>
	/// Seconds a projectile stays after it hits, so its trail can fade.
	/// </summary>
	[SerializeField]
	private float projectileDespawnDelay;

	public float GetProjectileDespawnDelay()
	{
		return projectileDespawnDelay;
	}
}
