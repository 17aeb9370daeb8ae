/*
 * Holds a preset flag and a serialized list of chunks for world generation.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldPreset : MonoBehaviour {

	public bool isRandomPreset;
	public List<WorldGenerator.Chunk> chunkGrid = new List<WorldGenerator.Chunk>();
}
