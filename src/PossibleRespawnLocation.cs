using UnityEngine;

/// <summary>
/// Marks a place where a respawn tent may be put. While a new world is generated each marker inside
/// the world (not in a border chunk) joins the generator's list, which is later sorted into the big biomes.
/// </summary>
public class PossibleRespawnLocation : MonoBehaviour
{
	void Start()
	{
		WorldChunk chunk = GetComponentInParent<WorldChunk>();
		if (Core.WorldGenerator != null && !Core.WorldGenerator.finished && !Core.loadingGame && (chunk == null || !chunk.isBorderChunk))
			Core.WorldGenerator.possibleRespawnLocations.Add(this);
	}
}
