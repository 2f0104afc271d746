using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Spawns the visual effects from pools of instances per prefab and keeps track of those in
	/// play. Nothing is drawn; the instances only exist.
	/// </summary>
	public sealed class GameVFXManager : MonoBehaviour, IProvider
	{
		private sealed class VfxPool
		{
			public readonly List<GameObject> instances = new List<GameObject>();
			public int maxSimultaneous = int.MaxValue;
		}

		private readonly Dictionary<GameObject, VfxPool> pools = new Dictionary<GameObject, VfxPool>();
		private int nextUniqueId = 1;

		private void Start()
		{
			DepInjector.AddProvider(this);
		}

		private void OnDestroy()
		{
			DepInjector.Remove<GameVFXManager>(this);
		}

		public int GetNextUniqueId()
		{
			return nextUniqueId++;
		}

		public void SetupVfxPool(GameObject prefab, Transform parent = null, int maxSimultaneous = int.MaxValue, uint capacityForMoreSimultaneous = 0, bool tryReuseExisting = false)
		{
			if (prefab == null)
			{
				return;
			}
			VfxPool pool = GetPool(prefab);
			pool.maxSimultaneous = maxSimultaneous;
		}

		/// <summary>
		/// An idle instance of the pool is used again; past the pool's limit the oldest one in play is
		/// taken over. Preview effects are not spawned.
		/// </summary>
		public GameObject SpawnVfx(GameObject prefab, Vector3 position, Quaternion rotation = default, bool previewMode = false, bool forStaticSceneOverride = false)
		{
			if (prefab == null || previewMode)
			{
				return null;
			}

			VfxPool pool = GetPool(prefab);
			pool.instances.RemoveAll(instance => instance == null);
			GameObject vfx = pool.instances.Find(instance => !instance.activeSelf);
			List<GameObject> active = pool.instances.FindAll(instance => instance.activeSelf);
			if (vfx == null && active.Count >= pool.maxSimultaneous && active.Count > 0)
			{
				vfx = active[0];
				pool.instances.Remove(vfx);
				pool.instances.Add(vfx);
			}
			if (vfx == null)
			{
				vfx = Instantiate(prefab, position, rotation, transform);
				vfx.name = prefab.name;
				pool.instances.Add(vfx);
			}

			vfx.transform.position = position;
			vfx.transform.rotation = rotation;
			vfx.SetActive(true);
			return vfx;
		}

		/// <summary>
		/// Lets the effect finish: it leaves play and its instance goes back to its pool.
		/// </summary>
		public static void StopVfxGently(GameObject vfx)
		{
			if (vfx != null)
			{
				vfx.SetActive(false);
			}
		}

		public void DestroyAddressablePool(int prefabId)
		{
			foreach (KeyValuePair<GameObject, VfxPool> entry in new List<KeyValuePair<GameObject, VfxPool>>(pools))
			{
				if (entry.Key == null || entry.Key.GetInstanceID() == prefabId)
				{
					foreach (GameObject instance in entry.Value.instances)
					{
						if (instance != null)
						{
							Destroy(instance);
						}
					}
					pools.Remove(entry.Key);
				}
			}
		}

		/// <summary>
		/// Destroys every pooled effect, as a new scene begins.
		/// </summary>
		public void CleanUp()
		{
			foreach (VfxPool pool in pools.Values)
			{
				foreach (GameObject instance in pool.instances)
				{
					if (instance != null)
					{
						Destroy(instance);
					}
				}
			}
			pools.Clear();
		}

		public string GetActiveVfxDump(string separator)
		{
			StringBuilder dump = new StringBuilder();
			foreach (VfxPool pool in pools.Values)
			{
				foreach (GameObject instance in pool.instances)
				{
					if (instance != null && instance.activeSelf)
					{
						dump.Append(instance.name).Append(separator);
					}
				}
			}
			return dump.ToString();
		}

		private VfxPool GetPool(GameObject prefab)
		{
			if (!pools.TryGetValue(prefab, out VfxPool pool))
			{
				pool = new VfxPool();
				pools[prefab] = pool;
			}
			return pool;
		}
	}
}
