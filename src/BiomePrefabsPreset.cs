using System.Collections.Generic;

/// <summary>
/// One kind of scenery a biome scatters over its chunks: the prefabs to pick from, their height,
/// how many tries per cell (density) and how many cells per chunk side (gridDensity).
/// </summary>
[System.Serializable]
public class BiomePrefabsPreset
{
	public List<UnityEngine.Object> prefabs = new List<UnityEngine.Object>();
	public float height;
	public int density;
	public int gridDensity;
}
