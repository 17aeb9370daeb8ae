// Stand-in for the PoolManager plug-in (PathologicalGames): pools made on first use by name that reuse despawned
// instances and send them the OnSpawned/OnDespawned messages. Pools start empty: the scene puts its prefabs in
// `prefabs` (a prefab spawned for the first time joins it too). Like the plug-in's pools, each lives on an object
// of the scene it was made in and goes with it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict : IEnumerable<KeyValuePair<string, SpawnPool>>
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		public SpawnPoolsDict()
		{
			EngineLoop.onReset += pools.Clear;
		}

		public SpawnPool this[string poolName]
		{
			get
			{
				prune();
				SpawnPool pool;
				if (!pools.TryGetValue(poolName, out pool)) pools[poolName] = pool = new SpawnPool { poolName = poolName, go = new GameObject("Pool " + poolName) };
				return pool;
			}
		}

		public IEnumerator<KeyValuePair<string, SpawnPool>> GetEnumerator() { prune(); return pools.GetEnumerator(); }

		void prune()
		{
			foreach (string name in pools.Where(p => p.Value.go == null).Select(p => p.Key).ToList()) pools.Remove(name);
		}
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class SpawnPool
	{
		public string poolName;
		internal GameObject go;
		public readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();
		readonly List<Transform> spawned = new List<Transform>();
		readonly Dictionary<Transform, List<Transform>> despawned = new Dictionary<Transform, List<Transform>>();
		readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			return Spawn(prefab, pos, rot, null);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
		{
			if (!prefabs.ContainsKey(prefab.name)) prefabs[prefab.name] = prefab;
			List<Transform> free;
			if (!despawned.TryGetValue(prefab, out free)) despawned[prefab] = free = new List<Transform>();
			free.RemoveAll(t => t == null);
			spawned.RemoveAll(t => t == null);
			Transform inst;
			if (free.Count > 0)
			{
				inst = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
				inst.SetParent(parent);
				inst.position = pos;
				inst.rotation = rot;
				inst.gameObject.SetActive(true);
			}
			else
			{
				inst = ((GameObject)Object.Instantiate(prefab.gameObject, pos, rot)).transform;
				inst.name = prefab.name;
				inst.SetParent(parent);
				inst.gameObject.SetActive(true);
				prefabOf[inst] = prefab;
			}
			spawned.Add(inst);
			inst.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			return inst;
		}

		public void Despawn(Transform instance)
		{
			if (!spawned.Remove(instance))
			{
				Debug.LogWarning("PoolManager: " + instance.name + " is not spawned in pool " + poolName);
				return;
			}
			instance.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
			instance.gameObject.SetActive(false);
			despawned[prefabOf[instance]].Add(instance);
		}

		public bool IsSpawned(Transform instance)
		{
			return spawned.Contains(instance);
		}
	}
}
