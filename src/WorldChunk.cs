/*
 * Builds and tracks the content of one rectangular world chunk, with sizes taken from its collider
 * bounds. Start either creates the child containers (CharactersFreeRoaming, Locations, Stuff,
 * Ground, Trees) for a new world or finds them by name when a game loads. populate lays ground
 * tiles, then runs a coroutine chain that places a location marker, waits for it to spawn and
 * finally calls the world generator to populate the next chunk. Characters, night objects and
 * random objects are kept in lists that SaveState stores as IDs and restores. Helpers scatter
 * props on a jittered grid, build an A* grid graph and find the chunk under a point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;


public class WorldChunk : MonoBehaviour {
	/// <summary>
	/// Filled by spawnChars; respawnCharacters destroys and rebuilds it, and SaveState stores it as
	/// IDs.
	/// </summary>
	List<GameObject> freeRoamingChars = new List<GameObject>();
	/// <summary>
	/// Saved and restored as IDs along with the other lists; despawnNightObjects destroys its
	/// entries and empties it.
	/// </summary>
	public List<GameObject> nightSpawnedObjects = new List<GameObject>();
	List<GameObject> randomObjects = new List<GameObject>();
	public Biome biome;

	/// <summary>
	/// These containers are created in Start or found on load by the names given there, so the
	/// names must match in both branches.
	/// </summary>
	GameObject CharactersFreeRoaming;
	public GameObject Locations;
	GameObject Stuff;
	GameObject Ground;
	GameObject Trees;
	GameObject Water;

	/// <summary>
	/// Together with loading, this makes populate run its normal path once: loading is set on entry
	/// and cleared only when OnSpawnLocation sets finished.
	/// </summary>
	public bool finished = false;
	public bool loading = false;

	public bool centralChunk = false;
	public bool isBorderChunk = false;

	public string locationName;
	public LocationPreset locationPreset;

	public class SaveState {
		public string biomeName;
		public Vector3 colliderSize;
		public bool isBorderChunk;

		public List<int> freeRoamingCharsIDs = new List<int>();
		public List<int> nightSpawnedObjectsIDs = new List<int>();
		public List<int> randomObjectsIDs = new List<int>();

    	public SaveState() {}

		/// <summary>
		/// Reads the BoxCollider size because later code sizes tiles, props and the A* graph from
		/// the collider bounds.
		/// </summary>
		public SaveState(WorldChunk worldChunk) {
			this.freeRoamingCharsIDs = Core.getIDsFrom(worldChunk.freeRoamingChars);
			this.nightSpawnedObjectsIDs = Core.getIDsFrom(worldChunk.nightSpawnedObjects);
			this.randomObjectsIDs = Core.getIDsFrom(worldChunk.randomObjects);
			this.biomeName = worldChunk.biome.name;
			this.isBorderChunk = worldChunk.isBorderChunk;
			this.colliderSize = worldChunk.GetComponent<BoxCollider>().size;
		}

		public void loadValues(WorldChunk worldChunk) {
			worldChunk.freeRoamingChars.Clear();
			// The cleared list is replaced by a new list built from the stored IDs.
			worldChunk.freeRoamingChars = Core.getGOsFromID(this.freeRoamingCharsIDs);
			worldChunk.nightSpawnedObjects.Clear();
			worldChunk.nightSpawnedObjects = Core.getGOsFromID(this.nightSpawnedObjectsIDs);
			worldChunk.randomObjects.Clear();
			worldChunk.randomObjects = Core.getGOsFromID(this.randomObjectsIDs);
			// An empty biome name loads no biome prefab; the chunk's collider is disabled instead.
			if (!string.IsNullOrEmpty(this.biomeName))
				worldChunk.biome = (Resources.Load("BiomePresets/" + this.biomeName) as GameObject).GetComponent<Biome>();
			if (string.IsNullOrEmpty(this.biomeName)) {
				worldChunk.GetComponent<Collider>().enabled = false;
			}
			worldChunk.isBorderChunk = this.isBorderChunk;
			worldChunk.GetComponent<BoxCollider>().size = this.colliderSize;
		}
	}

	void Awake() {
	}

	/// <summary>
	/// The null check skips entries already destroyed elsewhere; on a border chunk the list stays
	/// empty after this.
	/// </summary>
	public void respawnCharacters() {
		for (int i = 0; i < freeRoamingChars.Count; i++) {
			if (freeRoamingChars[i] != null) {
				Destroy(freeRoamingChars[i]);
			}
		}
		freeRoamingChars.Clear();
		spawnFreeRoamingCharacters();
	}

	void Start() {
		// When the generator has finished and no game is loading, neither branch runs and the
		// container fields stay unset.
		if (!Core.WorldGenerator.finished && !Core.loadingGame) {
			GetComponent<SaveableObject>().assignUniqueId();

			CharactersFreeRoaming = Core.AddPrefab("Dummies/Dummy", Vector3.zero, Quaternion.identity, this.gameObject);
			CharactersFreeRoaming.gameObject.name = "CharactersFreeRoaming";
			Core.addToSaveable(CharactersFreeRoaming);

			Locations = Core.AddPrefab("Dummies/Dummy", Vector3.zero, Quaternion.identity, this.gameObject);
			Locations.gameObject.name = "Locations";
			Core.addToSaveable(Locations);

			Stuff = Core.AddPrefab("Dummies/Dummy", Vector3.zero, Quaternion.identity, this.gameObject);
			Stuff.gameObject.name = "Stuff";
			Core.addToSaveable(Stuff);

			// Ground and Trees are parented under Stuff, which is why the loading branch looks
			// them up through Stuff's transform.
			Ground = Core.AddPrefab("Dummies/Dummy", Vector3.zero, Quaternion.identity, Stuff);
			Ground.gameObject.name = "Ground";
			Core.addToSaveable(Ground);

			Trees = Core.AddPrefab("Dummies/Dummy", Vector3.zero, Quaternion.identity, Stuff);
			Trees.gameObject.name = "Trees";
			Core.addToSaveable(Trees);
		}
		if (Core.loadingGame) {
			CharactersFreeRoaming = transform.Find("CharactersFreeRoaming").gameObject;
			Locations = transform.Find("Locations").gameObject;
			Stuff = transform.Find("Stuff").gameObject;
			this.Ground = Stuff.transform.Find("Ground").gameObject;
			Trees = Stuff.transform.Find("Trees").gameObject;
		}
	}

	/// <summary>
	/// Biome test mode bypasses the finished/loading guard and places no location, going straight
	/// to OnSpawnLocation.
	/// </summary>
	public void populate() {
		// TEST BIOME MODE
		if (Core.WorldGenerator.biomeTesting) {
			createGroundSprites();

			StartCoroutine(OnSpawnLocation());
			return;
		}
		
		if (!finished && !loading) {
			loading = true;
			createGroundSprites();
			StartCoroutine(spawnNextLocation());

		}
	}

	IEnumerator OnSpawnLocation() {
		// Waits one frame, then hides the location children and asks the generator for the next
		// chunk, so chunks populate one after another.
		yield return null;
		finished = true;
		loading = false;
		Core.deactivateChildren(Locations.transform);
		Core.WorldGenerator.populateNextWorldChunk();
	}

	public void spawnMiscObjects() {
		for (int i = 0; i < biome.miscPrefabs.Count; i++) {
			BiomePrefabsPreset preset = biome.miscPrefabs[i];
			if (preset.prefabs.Count > 0) {
				// Misc props go under the Trees container; the collider size is truncated to whole
				// units.
				distributeObjects(preset.prefabs, preset.height, preset.density, preset.gridDensity, Trees, (int)GetComponent<Collider>().bounds.size.x, (int)GetComponent<Collider>().bounds.size.z);
			}
		}
	}

	/// <summary>
	/// Uses 40-unit nodes, so a 12000 by 12000 collider gives a 300 by 300 graph centred on the
	/// chunk; autoLinkGrids with a 50-unit limit lets it link with neighbouring grid graphs.
	/// </summary>
	public void createAstarGraph() {
		GridGraph gg = AstarPath.active.astarData.CreateGraph(typeof(GridGraph)) as GridGraph;
		gg.center = transform.position;
		gg.neighbours = NumNeighbours.Four;
		gg.nodeSize = 40;
		gg.width = (int)(GetComponent<Collider>().bounds.size.x / gg.nodeSize);
		gg.depth = (int)(GetComponent<Collider>().bounds.size.z / gg.nodeSize);
		gg.UpdateSizeFromWidthDepth();
		LayerMask mask = 25198592;
		gg.collision.mask = mask;
		gg.collision.heightMask = mask;
		gg.collision.unwalkableWhenNoGround = false;
		gg.autoLinkDistLimit = 50f;
		gg.autoLinkGrids = true;
		AstarPath.active.astarData.AddGraph(gg);
	}

	public void spawnFreeRoamingCharacters() {
		// Border chunks get no free-roaming characters.
		if (isBorderChunk) {
			return;
		}
		StartCoroutine(spawnChars());
	}

	IEnumerator spawnChars() {
		for (int i = 0; i < biome.characters.Count; i++) {
			CharacterToSpawn charToSpawn = biome.characters[i];
			if (charToSpawn != null) {
				if (charToSpawn.character != null) {
					// Yields a frame after each character to spread the work; each one starts
					// inactive, has waypoints turned off and is registered to the WorldGrid as
					// moveable.
					for (int j = 0; j < charToSpawn.amount; j++) {
						Vector3 destPos = Core.getFreePointWithinBounds(GetComponent<Collider>(), 1f);
						Character character = Core.AddPrefab(charToSpawn.character, destPos, Quaternion.Euler(90, 0, 0), CharactersFreeRoaming, true).GetComponent<Character>();
						if (character != null) {
							character.noWaypoints = true;
							freeRoamingChars.Add(character.gameObject);
							Core.addToSaveable(character.gameObject, true);
							Core.WorldGrid.registerToNode(character.gameObject, WorldGrid.Cullable.Type.moveable);
							character.gameObject.SetActive(false);
						}
						yield return 0;
					}
				}
			}
		}
	}

	IEnumerator spawnNextLocation() {

		// On a predefined grid, a chunk with no assigned name gets no location.
		if (Core.WorldGenerator.predefinedGrid && string.IsNullOrEmpty(locationName)) {
			StartCoroutine(OnSpawnLocation());
			yield break;
		}



		LocationMarker lm;
		// A central chunk always gets the player base marker at zero position, with no preset
		// lookup.
		if (centralChunk) {
			lm = Core.AddPrefab("LocationMarker", new Vector3(0, 0, 0), Quaternion.identity, Locations, true).GetComponent<LocationMarker>();
			lm.locationName = "med_cottage_tree_01";
			lm.isPlayerBaseMarker = true;
		}
		else {
			// An empty name takes a random biome preset first (getLocationName sets locationPreset).
			if (locationName == string.Empty)
				locationName = getLocationName();
			else
				locationPreset = LocationPreset.getPreset(locationName);
			// No preset left to pick: the chunk stays without a location.
			if (locationName == string.Empty) {
				StartCoroutine(OnSpawnLocation());
				yield break;
			}
			// Margin passed to getPointWithinBounds, larger for bigger locations, for example 2700
			// for a big one; other types keep 0.
			float distanceFromBorder = 0;
			if (locationPreset.type == LocationPreset.Type.big) {
				distanceFromBorder = 2700f;
			}
			else if (locationPreset.type == LocationPreset.Type.medium) {
				distanceFromBorder = 1500f;
			}
			else if (locationPreset.type == LocationPreset.Type.mini) {
				distanceFromBorder = 1200f;
			}
			lm = Core.AddPrefab("LocationMarker", Core.getPointWithinBounds(GetComponent<Collider>(), distanceFromBorder), Quaternion.identity, Locations, true).GetComponent<LocationMarker>();
			lm.centerOffset = locationPreset.center;
			lm.locationName = locationName;
			// The player base name also marks this chunk as central.
			if (locationName == "med_cottage_tree_01") {
				lm.isPlayerBaseMarker = true;
				centralChunk = true;
			}
		}
		// Waits until the marker's spawnLocation coroutine ends before finishing the chunk.
		yield return lm.StartCoroutine(lm.spawnLocation(Locations, false));

		StartCoroutine(OnSpawnLocation());
	}

	/// <summary>
	/// Picks presets at random until one passes its random check and, if unique, has not yet
	/// spawned. When every preset is unique and already spawned it returns an empty name.
	/// </summary>
	string getLocationName() {
		// This check ends the recursion when nothing can be picked; otherwise each call draws a
		// new preset and roll, and a failed pick recurses. locationPreset is overwritten on every
		// draw, so it ends as the returned preset. A unique preset's spawned flag is set on the
		// biome's preset object itself.
		if (!biome.locationPresets.Exists(p => !p.unique || !p.spawned))
			return string.Empty;
		float rngValue = UnityEngine.Random.Range(0f, 1f);
		int rng = Random.Range(0, biome.locationPresets.Count);
		locationPreset = biome.locationPresets[rng];
		string name = biome.locationPresets[rng].name;
		if (locationPreset.checkRandom(rngValue)) {
			if (locationPreset.unique) {
				if (!locationPreset.spawned) {
					locationPreset.spawned = true;
					return name;
				}
			}
			else {
				return name;
			}
		}
		return getLocationName();
	}

	public void spawnNightObjects() {
	}

	public void despawnNightObjects() {
		for (int i = nightSpawnedObjects.Count - 1; i >= 0; i--) {
			if (nightSpawnedObjects[i] != null) {
				Destroy(nightSpawnedObjects[i]);
			}
		}
		nightSpawnedObjects.Clear();
	}

	public void spawnRandomObjects() {
		// Up to three objects per call; getUnspawnedObject can return null, and then that slot
		// spawns nothing.
		for (int i = 0; i < 3; i++) {
			RandomWorldObjects.RandomObject randomObject = Core.randomWorldObjects.getUnspawnedObject();
			if (randomObject != null) {
				tryToSpawnInChunk(randomObject.prefab);
			}
		}
	}

	void tryToSpawnInChunk(GameObject prefab, int retry = 0) {
		// Gives up after 11 rejected positions (retry 0 through 10), so an object may not spawn at
		// all.
		if (retry > 10) {
			return;
		}
		// Random offset within the collider footprint around the chunk centre; checks use the
		// world point transform.position + pos, while AddPrefab receives pos with the chunk as
		// parent.
		Vector3 pos = new Vector3(Random.Range(-GetComponent<Collider>().bounds.size.x / 2, GetComponent<Collider>().bounds.size.x / 2),
								  0,
								  Random.Range(-GetComponent<Collider>().bounds.size.z / 2, GetComponent<Collider>().bounds.size.z / 2));
		if (Core.canSpawnHere(transform.position + pos) && !Core.withinLocation(transform.position + pos)) {
			GameObject newObject = Core.AddPrefab(prefab, pos, Quaternion.Euler(90, 0, 0), gameObject);
			Core.addToSaveable(newObject, true);
			Core.WorldGrid.registerToNode(newObject, WorldGrid.Cullable.Type.normal);
			randomObjects.Add(newObject);
		}
		else {
			tryToSpawnInChunk(prefab, retry + 1);
		}
	}

	public void despawnRandomObjects() {
		for (int i = randomObjects.Count - 1; i >= 0; i--) {
			if (randomObjects[i] != null) {
				Destroy(randomObjects[i]);
			}
		}
		randomObjects.Clear();
	}

	/// <summary>
	/// Splits the area into square cells of 6000 / gridSize units and makes density attempts per
	/// cell. For example, gridSize 10 gives 600-unit cells, sizeX 12000 gives divX 20, and jitter
	/// is ±240 on x and z with height ±10%. Cells are walked row by row from the minimum x, maximum
	/// z corner.
	/// </summary>
	public void distributeObjects(List<UnityEngine.Object> objectsToDistribute, float height, int density, int gridSize, GameObject parent, int sizeX, int sizeZ) {
		// Removes nulls in place from the caller's list, such as the biome preset's prefab list.
		objectsToDistribute.RemoveAll(item => item == null);

		float gridArea = 6000;
		Vector3 parentPos = parent.transform.position;
		float size = gridArea / gridSize;
		int divX = (int)(sizeX / size);
		int divZ = (int)(sizeZ / size);
		float offset = size / 2.5f;
		int row = 0;
		int column = 0;

		// sizeX / 2 and sizeZ / 2 are integer divisions, so odd sizes round toward zero.
		Vector3 startPos = new Vector3(-sizeX / 2 + size / 2, 0, sizeZ / 2 - size / 2);

		for (int i = 0; i < divX * divZ; i++) {
			Vector3 parentSubPos = startPos + new Vector3(column * size, 0, -row * size);
			for (int j = 0; j < density; j++) {
				Vector3 pos = parentSubPos + new Vector3(Random.Range(-offset, offset), height + Random.Range(-height / 10, height / 10), Random.Range(-offset, offset));

				if (!Core.WorldGenerator.biomeTesting) {
					// Outside biome testing, a point with no WorldGrid node or a node that blocks
					// objects is skipped.
					WorldGrid.GNode node = Core.WorldGrid.getGNode(pos + parentPos, true);
					if (node == null || node.blocksObjects) {
						continue;
					}
				}

				if (Core.canSpawnHere(pos + parentPos)) {
					UnityEngine.Object obj = objectsToDistribute[Random.Range(0, objectsToDistribute.Count)];
					if (obj != null) {
						GameObject spawnedObject = Core.AddPrefab(objectsToDistribute[Random.Range(0, objectsToDistribute.Count)], pos, Quaternion.Euler(90, 0, 0), parent);
						if (spawnedObject != null) {
							CullableObject cullableObject = spawnedObject.GetComponent<CullableObject>();
							if (cullableObject != null) {
								// A zero size registers the object on one node; any other size
								// registers it as large across several nodes.
								if (cullableObject.size == Vector2.zero) {
									Core.WorldGrid.registerToNode(spawnedObject, WorldGrid.Cullable.Type.normal);
								}
								else {
									Core.WorldGrid.registerToNodes(spawnedObject, cullableObject.size, WorldGrid.Cullable.Type.large);
								}
							}
							else {
								Core.WorldGrid.registerToNode(spawnedObject, WorldGrid.Cullable.Type.normal);
							}

							ObjectPoolSpawner ps = spawnedObject.GetComponent<ObjectPoolSpawner>();
							if (ps != null) {
								ps.biomeType = biome.type;
							}

							Core.addToSaveable(spawnedObject);
						}
					}
				}
			}
			column++;
			if (column == divX) {
				row++;
				column = 0;
			}
		}
	}

	/// <summary>
	/// Covers the chunk with 600-unit tiles; a 12000-wide collider gives 20 columns, and any
	/// remainder under one tile is left bare. Each tile gets a random half rotation and a y offset
	/// between 0.001 and 0.5, so overlapping tiles get distinct heights. Tiles start inactive.
	/// </summary>
	public void createGroundSprites() {
		Core.WorldGrid.setGrid("World");

		float tileSize = 600; // unity units, not grid
		int width = (int)GetComponent<Collider>().bounds.size.x;
		int height = (int)GetComponent<Collider>().bounds.size.z;
		int tw = width / (int)tileSize;
		int th = height / (int)tileSize;
		int x = 0;
		int y = 0;
		int tiles = tw * th;
		for (int i = 0; i < tiles; i++) {
			int rot = Core.getRandomHalfRotation();
			float zOffset = Random.Range(0.001f, 0.5f);
			// The second vector centres the grid on the chunk; tiles / tw equals th.
			Vector3 spawnPos = new Vector3(tileSize * x + tileSize / 2, -200, tileSize * y + tileSize / 2) +
								new Vector3(-tw * tileSize / 2, zOffset, -tiles / tw * tileSize / 2);

			GameObject spawnedObject = Core.AddPrefab(biome.groundPrefab, spawnPos, Quaternion.Euler(90, rot, 0), Ground);
			Core.WorldGrid.registerToNode(spawnedObject, WorldGrid.Cullable.Type.normal);
			Core.addToSaveable(spawnedObject);
			spawnedObject.SetActive(false);

			x++;
			if (x == tw) {
				x = 0;
				y++;
			}
		}
	}

	public static WorldChunk getChunkAtPos(Vector3 pos) {
		// Casts down from y = 10 over 100 units on layer 4 and returns the first hit that has a
		// WorldChunk, or null.
		RaycastHit[] hit = Physics.RaycastAll(new Vector3(pos.x, 10, pos.z), new Vector3(0, -1, 0), 100, 1 << 4); // layer(World)
		for (int i = 0; i < hit.Length; i++) {
			WorldChunk wc = hit[i].transform.GetComponent<WorldChunk>();
			if (wc != null) {
				return wc;
			}
		}
		return null;
	}
}
