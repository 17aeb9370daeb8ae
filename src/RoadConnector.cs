/*
 * Links road connectors in different locations by running A* paths between them and laying road
 * tile prefabs along each path. On Awake each connector adds itself to the world generator's
 * shared list of unconnected roads, and it leaves that list when destroyed. A connection run takes
 * the current connector and its chosen target out of that list and asks the Seeker for a path.
 * When the path callback arrives, one tile is placed per path node except the last. A random
 * remaining connector then continues the chain, and once the list is empty the world generator's
 * onConnectedRoads is called.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using System.Linq;

public class RoadConnector : MonoBehaviour {
	Seeker seeker;
	public List<Vector3> nodePositions;
	/// <summary>
	/// Tiles placed by this connector, in path order; OnPathComplete reads the previous entry to
	/// choose diagonal variants.
	/// </summary>
	public List<GameObject> roadTiles;

	public List<RoadConnector> availableRoadConnectors;

	public Location location;

	/// <summary>
	/// When set, Awake leaves location as assigned and getRoadToConnectTo also accepts targets in
	/// the same location.
	/// </summary>
	public bool testing;

	public int retries;
	
	void Awake() {
		seeker = GetComponent<Seeker>();
		if (seeker != null) {
			// Path results come back through this callback, which also drives the next connection.
			seeker.pathCallback += OnPathComplete;
		}

		if (!testing) {
			location = Helpers.GetLocation(transform);
		}

		if (Core.WorldGenerator != null) {
			Core.WorldGenerator.unconnectedRoads.Add(this);
		}
	}

	void OnDestroy() {
		if (Core.WorldGenerator != null) {
			Core.WorldGenerator.unconnectedRoads.Remove(this);
		}
	}
	public void connectRoad2() {
		// Removing itself first keeps this connector from being picked as its own target.
		Core.WorldGenerator.unconnectedRoads.Remove(this);

		availableRoadConnectors = new List<RoadConnector>(Core.WorldGenerator.unconnectedRoads);
		for (int i = 0; i < availableRoadConnectors.Count; i++) {
			if (availableRoadConnectors[i].location == location) {
				availableRoadConnectors.Remove(availableRoadConnectors[i]);
				// Stepping i back after a removal keeps the element that shifted into slot i from
				// being skipped.
				i--;
			}
		}

		RoadConnector roadConnector = getRoadToConnectTo();
		if (roadConnector != null) {
			// The target also leaves the list, so no later connector starts a second path to it.
			Core.WorldGenerator.unconnectedRoads.Remove(roadConnector);
			seeker.StartPath(transform.position, roadConnector.transform.position);
		} else {
			Core.WorldGenerator.onConnectedRoads();
		}
	}

	public void connectRoad() {
		Core.WorldGenerator.unconnectedRoads.Remove(this);

		RoadConnector _roadConnectorInRange = null;
		availableRoadConnectors = new List<RoadConnector>(Core.WorldGenerator.unconnectedRoads);

		for (int i = 0; i < availableRoadConnectors.Count; i++) {
			// Each match overwrites the previous one, so the last qualifying connector in list
			// order wins.
			if (availableRoadConnectors[i] != null && availableRoadConnectors[i].location != location && Core.trueDistance(transform.position, availableRoadConnectors[i].transform.position) < 10000) {
				_roadConnectorInRange = availableRoadConnectors[i];
			}
		}

		if (_roadConnectorInRange != null) {
			Core.WorldGenerator.unconnectedRoads.Remove(_roadConnectorInRange);
			seeker.StartPath(transform.position, _roadConnectorInRange.transform.position);
		} else {
			// With no target in range, another random connector takes over instead of ending the
			// chain.
			connectNextRoadConnector();
		}
	}

	RoadConnector getRoadToConnectTo() {
		if (availableRoadConnectors.Count > 0) {
			RoadConnector roadConnector = availableRoadConnectors[Random.Range(0, availableRoadConnectors.Count)];
			if (roadConnector.location != location || testing) {
				return roadConnector;
			} else {
				return getRoadToConnectTo();
			}
		}

		return null;
	}

	void connectNextRoadConnector() {	
		if (Core.WorldGenerator.unconnectedRoads.Count > 0) {
			// This connector is already out of the list, so the chain moves to a different one
			// until the list is empty.
			Core.WorldGenerator.unconnectedRoads[Random.Range(0, Core.WorldGenerator.unconnectedRoads.Count)].connectRoad();
		}else{
			Core.WorldGenerator.onConnectedRoads();
		}
	}

	public virtual void OnPathComplete(Path _p) {
		List<GraphNode> nodes = _p.path;

		for (int i = 0; i < nodes.Count; i++) {
			// A* node positions are integers scaled by 1000; dividing converts them to world
			// coordinates.
			Vector3 position = new Vector3(nodes[i].position.x, nodes[i].position.y, nodes[i].position.z) / 1000f;
			// A zero vector means there is no following node; placeRoadTile then uses the current
			// position instead.
			Vector3 nextPosition = new Vector3(0,0,0);
			if (i < nodes.Count - 1) {
				nextPosition = new Vector3(nodes[i+1].position.x, nodes[i+1].position.y, nodes[i+1].position.z) / 1000f;
			}
			Vector3 nextNextPosition = new Vector3(0,0,0);
			if (i < nodes.Count - 2) {
				nextNextPosition = new Vector3(nodes[i+2].position.x, nodes[i+2].position.y, nodes[i+2].position.z) / 1000f;
			}
			// The first tile has no predecessor, so its type depends only on the step direction.
			if (i == 0) {
				if (position.z == nextPosition.z) {
					placeRoadTile(position, nextPosition, "horizontal");
				} else if (position.x == nextPosition.x) {
					placeRoadTile(position, nextPosition, "vertical");
				} else if (position.x < nextPosition.x && position.z < nextPosition.z) {
					placeRoadTile(position, nextPosition, "diagonal_1");
				} else if (position.x < nextPosition.x && position.z > nextPosition.z) {
					placeRoadTile(position, nextPosition, "diagonal_2");
				} else if (position.x > nextPosition.x && position.z < nextPosition.z) {
					var roadTile = placeRoadTile(position, nextPosition, "vertical");
					// A step toward lower x and higher z reuses the vertical tile, shifted 400
					// units toward negative x.
					roadTile.transform.position -= new Vector3(400,0,0);
				} else if (position.x > nextPosition.x && position.z > nextPosition.z) {
					placeRoadTile(position, nextPosition, "diagonal_1a");
				}
			} 
			// The last node gets no tile of its own. roadTiles[i-1] relies on exactly one tile per
			// earlier node.
			if (i > 0 && i < nodes.Count - 1) {
				string previousRoadType = roadTiles[i-1].GetComponent<RoadTile>().type;
				if (position.z == nextPosition.z) {
					placeRoadTile(position, nextPosition, "horizontal");
				} else if (position.x == nextPosition.x) {
					placeRoadTile(position, nextPosition, "vertical");
				} else if (position.x < nextPosition.x && position.z < nextPosition.z) {
					placeRoadTile1(position, nextPosition, nextNextPosition, previousRoadType);
				} else if (position.x < nextPosition.x && position.z > nextPosition.z) {
					placeRoadTile2(position, nextPosition, nextNextPosition, previousRoadType);
				} else if (position.x > nextPosition.x && position.z > nextPosition.z) {
					placeRoadTile1(position, nextPosition, nextNextPosition, previousRoadType);
				} else if (position.x > nextPosition.x && position.z < nextPosition.z) {
					placeRoadTile2(position, nextPosition, nextNextPosition, previousRoadType);
				}
			}

		}

		connectNextRoadConnector();

	}

	/// <summary>
	/// Handles the diagonal steps toward higher x and z and toward lower x and z. If the path
	/// straightens after the next node, it chooses diagonal_1b after a 1-family or horizontal tile,
	/// otherwise diagonal_1c. If the path keeps going diagonally, it chooses diagonal_1a after
	/// diagonal_1, diagonal_1b after horizontal, and plain diagonal_1 otherwise.
	/// </summary>
	void placeRoadTile1(Vector3 position, Vector3 nextPosition, Vector3 nextNextPosition, string previousRoadType) {
		if (nextNextPosition.z == nextPosition.z || nextNextPosition.x == nextPosition.x) {
			if (previousRoadType == "diagonal_1a" || previousRoadType == "diagonal_1" || previousRoadType == "diagonal_1b" || previousRoadType == "horizontal") {
				placeRoadTile(position, nextPosition, "diagonal_1b");
			} else {
				placeRoadTile(position, nextPosition, "diagonal_1c");
			}
		} else {
			if (previousRoadType == "diagonal_1") {
				placeRoadTile(position, nextPosition, "diagonal_1a");
			} else if (previousRoadType == "horizontal") {
				placeRoadTile(position, nextPosition, "diagonal_1b");
			} else {
				placeRoadTile(position, nextPosition, "diagonal_1");
			}
		}
	}

	/// <summary>
	/// Same scheme as placeRoadTile1 for the other two diagonal directions, using the 2-family tile
	/// names.
	/// </summary>
	void placeRoadTile2(Vector3 position, Vector3 nextPosition, Vector3 nextNextPosition, string previousRoadType) {
		if (nextNextPosition.z == nextPosition.z || nextNextPosition.x == nextPosition.x) {
			if (previousRoadType == "diagonal_2a" || previousRoadType == "diagonal_2" || previousRoadType == "diagonal_2b" || previousRoadType == "horizontal") {
				placeRoadTile(position, nextPosition, "diagonal_2b");
			} else {
				placeRoadTile(position, nextPosition, "diagonal_2a");
			}
		} else {
			if (previousRoadType == "diagonal_2") {
				placeRoadTile(position, nextPosition, "diagonal_2a");
			} else if (previousRoadType == "horizontal") {
				placeRoadTile(position, nextPosition, "diagonal_2b");
			} else {
				placeRoadTile(position, nextPosition, "diagonal_2");
			}
		}
	}

	GameObject placeRoadTile(Vector3 position, Vector3 nextPosition, string tileType) {
		if (nextPosition == new Vector3(0,0,0)) {
			nextPosition = position;
		}
		// Places the tile at the midpoint of the step, for example (10,_,20) and (12,_,20) give x
		// 11, z 20. The y value is replaced on the next line.
		Vector3 _posRoadTile = position - (position - nextPosition)/2f - new Vector3(0, Random.Range(49f, 51f), 0);
		_posRoadTile.y = Core.getYpos(PosType.decal2, true);
		GameObject prefabRoadTile = Core.AddPrefab("Roads/road_forest_" + tileType, _posRoadTile, Quaternion.Euler(90,0,0), Core.WorldGenerator.RoadsGO, true);
		Core.addToSaveable(prefabRoadTile);
		// The tile marks its grid nodes as occupied and registers with the world grid before being
		// recorded in roadTiles.
		prefabRoadTile.GetComponent<OccupyGNodes>().occupy();
		Core.WorldGrid.registerToNode(prefabRoadTile);
		prefabRoadTile.GetComponent<RoadTile>().type = tileType;
		roadTiles.Add(prefabRoadTile);
		return prefabRoadTile;
	}
}
