using UnityEngine;

/// <summary>
/// Marks a place where a respawn tent may be put. While a new world is generated each marker joins
/// the generator's list, which is later sorted into the big biomes.
/// </summary>
public class PossibleRespawnLocation : MonoBehaviour
{
	void Awake()
	{
		if (Core.WorldGenerator != null && !Core.WorldGenerator.finished && !Core.loadingGame)
			Core.WorldGenerator.possibleRespawnLocations.Add(this);
	}
}
