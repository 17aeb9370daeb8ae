using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// A 2D light of lightRadius (scaled with the object). While enabled it is one of the Controller's
/// logic lights, which relight it often: the pathfinding nodes it covers carry litPenalty on top of
/// their own, so creatures path around light. A light that is off or not updating its graph (while
/// flickering) lights no nodes.
/// </summary>
public class Light2D : MonoBehaviour
{
	public float lightIntensity = 1;
	public float lightRadius = 100;
	public bool lightsPlayer;
	public bool updateGraph = true;
	public uint litPenalty = 1000;
	List<GraphNode> litNodes = new List<GraphNode> ();

	public float LightIntensity {
		get { return lightIntensity; }
		set { lightIntensity = value; }
	}

	void OnEnable ()
	{
		Core.Controller.logicLights.Add (this);
	}

	void OnDisable ()
	{
		unlightGraphNodes ();
		if (Core.Controller != null) {
			Core.Controller.logicLights.Remove (this);
		}
	}

	public void lightGraphNodes ()
	{
		float size = lightRadius * transform.lossyScale.x * 2;
		lightGraphNodes (new Bounds (transform.position, new Vector3 (size, size, size)));
	}

	public void lightGraphNodes (Bounds bounds)
	{
		if (!updateGraph || lightIntensity <= 0 || AstarPath.active == null) {
			return;
		}
		foreach (NavGraph graph in AstarPath.active.graphs) {
			GridGraph grid = graph as GridGraph;
			if (grid != null) {
				foreach (GraphNode node in grid.GetNodesInArea (bounds)) {
					node.penalty += litPenalty;
					litNodes.Add (node);
				}
			}
		}
	}

	public void unlightGraphNodes ()
	{
		// Another object may have reset a node's penalty meanwhile.
		for (int i = 0; i < litNodes.Count; i++) {
			if (litNodes [i].penalty >= litPenalty) {
				litNodes [i].penalty -= litPenalty;
			}
		}
		litNodes.Clear ();
	}
}
