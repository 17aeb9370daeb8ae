using UnityEngine;
using Pathfinding;

public partial class Liquid
{
	/// <summary>
	/// Nodes under the burning liquid get a high penalty so characters avoid the fire;
	/// updateGraphStopBurn resets them to 1.
	/// </summary>
	void updateGraphBurn ()
	{
		Bounds bounds = GetComponent<Collider> ().bounds;
		foreach (NavGraph graph in AstarPath.active.graphs) {
			GridGraph grid = graph as GridGraph;
			if (grid != null) {
				foreach (GraphNode node in grid.GetNodesInArea (bounds)) {
					node.penalty = 10000;
					affectedNodes.Add (node);
				}
			}
		}
	}
}
