using UnityEngine;
using Pathfinding;

public partial class Item
{
	Bounds graphBounds;

	/// <summary>
	/// Rescans the graph where the item was and where it is now. With updateGraphPenalty the nodes
	/// around it also get graphTag, and those tagged at the old spot go back to tag 0.
	/// </summary>
	public void updateGraph ()
	{
		Collider collider = GetComponent<Collider> ();
		if (AstarPath.active == null || collider == null) {
			return;
		}
		if (graphBounds.size != Vector3.zero) {
			AstarPath.active.UpdateGraphs (graphBounds);
		}
		graphBounds = collider.bounds;
		AstarPath.active.UpdateGraphs (graphBounds);

		if (updateGraphPenalty) {
			foreach (GraphNode node in affectedNodes) {
				node.Tag = 0;
			}
			affectedNodes.Clear ();
			Core.setNodesTagAround (affectedNodes, transform.position, graphUpdateSize, graphTag);
		}
	}
}
