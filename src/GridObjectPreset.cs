/*
 * Describes a placeable grid object and holds its own grid nodes, from which it picks the nodes
 * where another preset may spawn; GridObject pairs a preset with an amount.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridObjectPreset : MonoBehaviour
{
	public bool location;
	public bool scene;
	public int size;

	public bool blocksObjects = true;
	public bool blocksCharacters = true;

	public List<WorldGrid.GNode> gNodes = new List<WorldGrid.GNode>();

	public List<WorldGrid.GNode> getFreeNodesToSpawnGObject(GridObjectPreset gObject)
	{
		List<WorldGrid.GNode> freeNodes = new List<WorldGrid.GNode>();
		for (int i = 0; i < gNodes.Count; i++)
		{
			WorldGrid.GNode gNode = gNodes[i];
			// Each node decides for itself whether the preset fits.
			if (gNode.canSpawnGObject(gObject))
			{
				freeNodes.Add(gNode);
			}
		}
		return freeNodes;
	}
}

[System.Serializable]
public class GridObject
{
	public GridObjectPreset preset;
	public int amount;
}
