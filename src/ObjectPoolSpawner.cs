using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Placed with a biome's scenery; spawns amount pooled objects (names from prefabNames, pool pool)
/// within radius of itself. Spawners register with the world generator as they are created, and
/// the Controller (Core.objectPoolSpawnerController) spawns them all in generation step 12.
/// </summary>
public class ObjectPoolSpawner : MonoBehaviour
{
	public class Controller
	{
		public void spawn()
		{
			List<ObjectPoolSpawner> spawners = Core.WorldGenerator.objectPoolSpawners;
			for (int i = 0; i < spawners.Count; i++)
			{
				if (spawners[i] != null)
					spawners[i].spawn();
			}
		}
	}

	public Biome.Type biomeType;
	public string pool = "FX";
	public List<string> prefabNames = new List<string>();
	public int amount = 1;
	public float radius;

	void Awake()
	{
		if (Core.WorldGenerator != null)
			Core.WorldGenerator.objectPoolSpawners.Add(this);
	}

	public void spawn()
	{
		for (int i = 0; i < amount && prefabNames.Count > 0; i++)
		{
			Vector3 pos = transform.position + Core.RandomOnUnitCircle3(Random.Range(0f, radius));
			Core.AddPooledPrefab(pool, prefabNames[Random.Range(0, prefabNames.Count)], pos, Quaternion.Euler(90, Core.getRandomHalfRotation(), 0), transform);
		}
	}
}
