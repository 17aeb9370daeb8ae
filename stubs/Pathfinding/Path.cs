// Stand-in for the A* Pathfinding plug-in: paths, A* search, the Seeker component.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {

	public delegate void OnPathDelegate(Path p);

	public class Path {
		public Vector3 startPoint, endPoint;
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();
		public bool error;
		public string errorLog = "";
		static int searchId;

		void fail(string msg) { error = true; errorLog = msg; }

		static long dist(GraphNode a, GraphNode b) {
			double dx = a.position.x - b.position.x, dz = a.position.z - b.position.z;
			return (long)System.Math.Sqrt(dx * dx + dz * dz);
		}

		// A* from the walkable node nearest startPoint to the nearest node of the same area near endPoint.
		// Nodes whose tag is not in tags are not entered; entering a node costs its penalty and its tag's penalty.
		internal void search(int tags, int[] tagPenalties) {
			AstarPath a = AstarPath.active;
			if (a == null) { fail("No AstarPath object in the scene"); return; }
			a.astarData.updateAreas();
			NNConstraint c = new NNConstraint { tags = tags };
			GraphNode s = a.GetNearest(startPoint, c).node;
			if (s == null) { fail("Couldn't find a node close to the start point"); return; }
			c.constrainArea = true;
			c.area = (int)s.Area;
			GraphNode e = a.GetNearest(endPoint, c).node;
			if (e == null) { fail("Couldn't find a node close to the end point"); return; }

			int id = ++searchId;
			PriorityQueue<GraphNode, long> open = new PriorityQueue<GraphNode, long>();
			List<GraphNode> buf = new List<GraphNode>();
			s.searchId = id; s.closed = false; s.g = 0; s.parent = null;
			open.Enqueue(s, dist(s, e));
			bool found = false;
			while (open.Count > 0) {
				GraphNode n = open.Dequeue();
				if (n.closed) continue;
				n.closed = true;
				if (n == e) { found = true; break; }
				buf.Clear();
				n.neighbours(buf);
				foreach (GraphNode m in buf) {
					if (((tags >> (int)m.Tag) & 1) == 0) continue;
					if (m.searchId != id) { m.searchId = id; m.closed = false; m.g = long.MaxValue; }
					if (m.closed) continue;
					long g = n.g + dist(n, m) + m.penalty + (tagPenalties != null && m.Tag < tagPenalties.Length ? tagPenalties[m.Tag] : 0);
					if (g >= m.g) continue;
					m.g = g; m.parent = n;
					open.Enqueue(m, g + dist(m, e));
				}
			}
			if (!found) { fail("Searched all reachable nodes, but could not find the target"); return; }
			for (GraphNode n = e; n != null; n = n.parent) path.Add(n);
			path.Reverse();
			foreach (GraphNode n in path) vectorPath.Add((Vector3)n.position);
			vectorPath[0] = s.closestPoint(startPoint);
			if (path.Count == 1) vectorPath.Add(e.closestPoint(endPoint));
			else vectorPath[vectorPath.Count - 1] = e.closestPoint(endPoint);
		}
	}
}

// The plug-in keeps Seeker in the global namespace.
public class Seeker : MonoBehaviour {
	public Pathfinding.OnPathDelegate pathCallback;
	public int traversableTags = -1;
	public int[] tagPenalties = new int[32];
	Pathfinding.Path current;

	public Pathfinding.Path GetCurrentPath() { return current; }

	public Pathfinding.Path StartPath(Vector3 start, Vector3 end) { return StartPath(start, end, null); }

	// Searched at once; the callback, then pathCallback, get the result before this returns.
	public Pathfinding.Path StartPath(Vector3 start, Vector3 end, Pathfinding.OnPathDelegate callback) {
		Pathfinding.Path p = new Pathfinding.Path { startPoint = start, endPoint = end };
		current = p;
		p.search(traversableTags, tagPenalties);
		if (callback != null) callback(p);
		if (pathCallback != null) pathCallback(p);
		return p;
	}
}
