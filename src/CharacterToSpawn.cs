using System;

/// <summary>
/// One entry of a biome's free-roaming creatures: the prefab and how many to spawn.
/// </summary>
[Serializable]
public class CharacterToSpawn
{
	public UnityEngine.Object character;
	public int amount;
}
