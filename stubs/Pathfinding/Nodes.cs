// Stand-in for the A* Pathfinding plug-in: integer positions, graph nodes, nearest-node queries.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {

	// Positions in thousandths of a world unit.
	public struct Int3 {
		public const int Precision = 1000;
		public int x, y, z;
		public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public static explicit operator Int3(Vector3 v) {
			return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision));
		}
		public static explicit operator Vector3(Int3 i) {
			return new Vector3(i.x, i.y, i.z) / Precision;
		}
	}

	public enum NumNeighbours { Four, Eight }

	public class GraphNode {
		public Int3 position;
		public uint penalty;
		public uint Tag;
		public uint Area;
		internal NavGraph graph;
		internal List<GraphNode> links;
		bool walkable = true;
		// A* scratch state
		internal long g;
		internal GraphNode parent;
		internal int searchId;
		internal bool closed;

		public bool Walkable {
			get { return walkable; }
			set { if (walkable != value) AstarData.areasDirty = true; walkable = value; }
		}

		// Adds the walkable nodes reachable in one step.
		internal virtual void neighbours(List<GraphNode> buf) {
			if (links == null) return;
			foreach (GraphNode l in links)
				if (!l.graph.removed && l.Walkable) buf.Add(l);
		}

		internal virtual Vector3 closestPoint(Vector3 p) {
			return (Vector3)position;
		}
	}

	public class GridNode : GraphNode {
		internal int x, z;
		static readonly int[] dx = { 1, 0, -1, 0 }, dz = { 0, 1, 0, -1 };

		internal override void neighbours(List<GraphNode> buf) {
			GridGraph gg = (GridGraph)graph;
			int ok = 0;
			for (int i = 0; i < 4; i++) {
				GridNode n = gg.at(x + dx[i], z + dz[i]);
				if (n != null && n.Walkable) { ok |= 1 << i; buf.Add(n); }
			}
			if (gg.neighbours == NumNeighbours.Eight) {
				for (int i = 0; i < 4; i++) {
					int j = (i + 1) % 4, both = 1 << i | 1 << j;
					if (gg.cutCorners ? (ok & both) == 0 : (ok & both) != both) continue;
					GridNode n = gg.at(x + dx[i] + dx[j], z + dz[i] + dz[j]);
					if (n != null && n.Walkable) buf.Add(n);
				}
			}
			base.neighbours(buf);
		}

		internal override Vector3 closestPoint(Vector3 p) {
			Vector3 c = (Vector3)position;
			float h = ((GridGraph)graph).nodeSize / 2;
			return new Vector3(Mathf.Clamp(p.x, c.x - h, c.x + h), c.y, Mathf.Clamp(p.z, c.z - h, c.z + h));
		}
	}

	public class NNConstraint {
		public bool constrainWalkability = true, walkable = true;
		public bool constrainTags = true;
		public int tags = -1;
		public bool constrainArea;
		public int area = -1;
		public bool constrainDistance = true;

		public static NNConstraint None {
			get { return new NNConstraint { constrainWalkability = false, constrainTags = false, constrainDistance = false }; }
		}
		public static NNConstraint Default { get { return new NNConstraint(); } }

		public virtual bool Suitable(GraphNode n) {
			if (constrainWalkability && n.Walkable != walkable) return false;
			if (constrainTags && ((tags >> (int)n.Tag) & 1) == 0) return false;
			if (constrainArea && area >= 0 && n.Area != area) return false;
			return true;
		}
	}

	public struct NNInfo {
		public GraphNode node;
		public Vector3 position;
	}
}
