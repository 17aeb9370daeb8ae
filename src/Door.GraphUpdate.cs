using UnityEngine;
using Pathfinding;

public partial class Door
{
	Bounds graphBounds;

	/// <summary>
	/// While the body swings, the graph where it was and where it is gets rescanned, and the nodes
	/// under it a penalty so characters go round a moving door. close() resets those nodes to 1.
	/// </summary>
	void updateGraph ()
	{
		Bounds bounds = body.GetComponent<Collider> ().bounds;
		if (graphBounds.size != Vector3.zero) {
			AstarPath.active.UpdateGraphs (graphBounds);
		}
		graphBounds = bounds;
		AstarPath.active.UpdateGraphs (bounds);
		foreach (NavGraph graph in AstarPath.active.graphs) {
			GridGraph grid = graph as GridGraph;
			if (grid != null) {
				foreach (GraphNode node in grid.GetNodesInArea (bounds)) {
					node.penalty = 3000;
					if (!affectedNodes.Contains (node)) {
						affectedNodes.Add (node);
					}
				}
			}
		}
	}
}
