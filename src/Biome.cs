using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A biome preset (prefabs in Resources/BiomePresets): what a world chunk of this biome is made of,
/// its ground, scenery, creatures, locations and grid objects.
/// </summary>
public class Biome : MonoBehaviour
{
	/// <summary>The name is also the biome's object-grid name and, with "_od", its UI text key.</summary>
	public enum Type
	{
		meadow,
		forest,
		forest_mutated
	}

	public Type type;
	public int difficulty;
	public Object groundPrefab;
	public List<BiomePrefabsPreset> miscPrefabs = new List<BiomePrefabsPreset>();
	public List<CharacterToSpawn> characters = new List<CharacterToSpawn>();
	public List<LocationPreset> locationPresets = new List<LocationPreset>();
	public List<GridObject> gObjects = new List<GridObject>();

	/// <summary>The biome of the world chunk under pos; null outside every chunk.</summary>
	public static Biome getBiomeAtPos(Vector3 pos)
	{
		WorldChunk chunk = WorldChunk.getChunkAtPos(pos);
		return chunk != null ? chunk.biome : null;
	}
}
