// Stand-in for the A* Pathfinding plug-in: the scene's pathfinding hub, graph updates.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour {
	public static AstarPath active;
	public AstarData astarData = new AstarData();
	public float maxNearestNodeDistance = 100;

	public NavGraph[] graphs { get { return astarData.graphs; } }

	void Awake() { active = this; }

	void OnDestroy() { if (active == this) active = null; }

	internal static List<Collider> colliders() {
		List<Collider> l = new List<Collider>();
		foreach (Collider c in Object.FindObjectsOfType<Collider>())
			if (c.enabled) l.Add(c);
		return l;
	}

	public void Scan() {
		List<Collider> cols = colliders();
		foreach (NavGraph g in graphs) g.scan(cols);
		foreach (NavGraph g in graphs) g.OnPostScan(this);
	}

	public void UpdateGraphs(Bounds bounds) {
		UpdateGraphs(new GraphUpdateObject(bounds));
	}

	// Applied at once (the plug-in queues them; callers see the same result).
	public void UpdateGraphs(GraphUpdateObject o) {
		System.Lazy<List<Collider>> cols = new System.Lazy<List<Collider>>(colliders);
		foreach (NavGraph g in graphs) g.update(o, cols);
	}

	public NNInfo GetNearest(Vector3 position) {
		return GetNearest(position, NNConstraint.None);
	}

	public NNInfo GetNearest(Vector3 position, NNConstraint constraint) {
		if (constraint.constrainArea) astarData.updateAreas();
		NNInfo best = new NNInfo();
		float bestD = float.PositiveInfinity;
		foreach (NavGraph g in graphs) {
			NNInfo n = g.GetNearest(position, constraint, maxNearestNodeDistance);
			if (n.node == null) continue;
			Vector3 q = (Vector3)n.node.position;
			float d = new Vector2(q.x - position.x, q.z - position.z).sqrMagnitude;
			if (d < bestD) { bestD = d; best = n; }
		}
		return best;
	}
}

namespace Pathfinding {
	public class GraphUpdateObject {
		public Bounds bounds;
		public bool updatePhysics = true;
		public bool modifyTag;
		public int setTag;

		public GraphUpdateObject() { }
		public GraphUpdateObject(Bounds b) { bounds = b; }
	}

	// Sets the tag of the nodes under this object's collider (or renderer) bounds.
	public class GraphUpdateScene : MonoBehaviour {
		public int setTag;

		public void Apply() {
			if (AstarPath.active == null) return;
			Collider c = GetComponent<Collider>();
			Renderer r = GetComponent<Renderer>();
			Bounds b = c != null ? c.bounds : r != null ? r.bounds : new Bounds(transform.position, Vector3.zero);
			AstarPath.active.UpdateGraphs(new GraphUpdateObject(b) { updatePhysics = false, modifyTag = true, setTag = setTag });
		}
	}
}
