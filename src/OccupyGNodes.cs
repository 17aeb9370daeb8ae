using UnityEngine;

/// <summary>
/// Marks the object-grid cells under this object (a road tile) as taken, in whichever biome grid
/// they lie, so no grid object is placed over it.
/// </summary>
public class OccupyGNodes : MonoBehaviour
{
	public bool blocksObjects = true;
	public bool blocksCharacters = false;

	public void occupy()
	{
		Collider col = GetComponentInChildren<Collider>();
		Bounds bounds = col != null ? col.bounds : new Bounds(transform.position, Vector3.zero);
		Core.WorldGrid.occupyGNodes(bounds, null, blocksObjects, blocksCharacters, true);
	}
}
