/*
 * Builds the game world as a square grid of chunks centred on the origin. The layout comes either
 * from a fixed chunk preset or from picking, for each chunk, a biome whose difficulty matches its
 * distance from the origin; on a loaded game the world is restored from the save instead.
 * Generation is a chain of calls and coroutines: chunk creation, an optional tutorial dream, chunk
 * population one at a time, road connection over a temporary pathfinding graph, grid objects and
 * respawn tents, a pathfinding scan, characters and items, then onFinished and the loading-screen
 * fade. Per-biome object grids live in BigBiome entries and are written through
 * Core.WorldGrid.currentObjectGrid, which each step sets before use. Nested SaveState classes
 * capture chunk, location and big-biome data by ID and restore it into the same lists.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Pathfinding;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;

/**
 * \file WorldGenerator.cs
 * Code responsible for the generation of the starting, or if loading, current \ref World.
 */

/**
 * Code responsible for the generation of the starting, or if loading, current \ref World.
 */
public class WorldGenerator : MonoBehaviour {

	/** \name Chunks Parameters
	 * Settings related to the generation of \ref WorldChunks
	 */
	/**@{*/

	/** Size of each \ref WorldChunk */
	public float chunkSize;
	/** A GameObject in which instances of PlayerBase will be stored.
	 * The PlayerBase is a landmark that the Player can never leave, serving as a last resort re-spawn location even in a scenario of permanent death.
	 * There's a few in each game. */
	public GameObject playerBase;

    /// <summary>
    /// Total number of chunks; its square root is the row length, so 25, 9 or 1 give 5x5, 3x3 or
    /// 1x1 layouts. Start overwrites it unless predefinedGrid is set.
    /// </summary>
    public int chunkAmount;
    /// <summary>
    /// Counts chunks made so far. createNextWorldChunk stops when it reaches chunkAmount, and
    /// createPredefinedChunks resets it to 0 between its creation pass and its border pass.
    /// </summary>
    public int currentChunk;

	/// <summary>
	/// Grid cursor for the next chunk position. The column advances per chunk and wraps to 0 when
	/// it reaches the square root of chunkAmount; each wrap moves the row on by one.
	/// </summary>
	int chunkRow;
	int chunkColumn;

	/// <summary>
	/// Temporary coarse graph that exists only while roads are connected: connectRoads creates and
	/// scans it, and onConnectedRoads removes it again.
	/// </summary>
	GridGraph roadGraph;

	/// <summary>
	/// Source of biome choices. createNextWorldChunk filters them by difficulty, and getBiomePreset
	/// returns the first one of a given type.
	/// </summary>
	public List<Biome> biomePresets = new List<Biome>();
	/// <summary>
	/// Set true at the end of both the generation chain and the load path, just before onFinished
	/// runs.
	/// </summary>
	public bool finished;
    /// <summary>
    /// True from the start of the first-play intro until the delayed step in activatePlayer;
    /// checkIfFinishedIntro stops polling once it is false.
    /// </summary>
    public bool playingIntro;
    /// <summary>
    /// Every chunk in creation order, including the border fillers made by createWorldChunk.
    /// SaveState pairs chunk states with this list by index.
    /// </summary>
    public List<WorldChunk> worldChunks = new List<WorldChunk>();
    /// <summary>
    /// Work queue for population. onPrepareTutorial fills it with a copy of worldChunks, and
    /// populateNextWorldChunk drains it one random chunk per call; once it is empty the chain moves
    /// on to onLoadedAllChunks.
    /// </summary>
    private List<WorldChunk> notPopulatedWorldChunks = new List<WorldChunk>();
	/// <summary>
	/// When there is no player base, connectRoads starts road connection from the first entry of
	/// this list.
	/// </summary>
	public List<RoadConnector> unconnectedRoads = new List<RoadConnector>();
	public List<Location> locations = new List<Location>();
    public List<DifficultyPreset> difficultyPresets = new List<DifficultyPreset>();
    public List<LocationPreset> locationPresets = new List<LocationPreset>();
    /// <summary>
    /// On random worlds each preset here is assigned by name to one random chunk of the same
    /// difficulty that is not central and has no location yet. A preset with no such chunk is not
    /// placed.
    /// </summary>
    public List<LocationPreset> mustSpawnLocations = new List<LocationPreset>();
    /// <summary>
    /// Records each container that received a must-spawn item in distributeMustSpawnItems; a
    /// container appears once per item it received.
    /// </summary>
    public List<Inventory> mustSpawnItemsContainers = new List<Inventory>();

    /// <summary>
    /// Saveable parent for all chunks, border markers and landmarks. It is created in
    /// generateWorld, so on the load path it stays null and activatePlayer uses no delay.
    /// </summary>
    GameObject WorldChunksGO = null;
	public GameObject OutsideLocationsGO;
	public GameObject RoadsGO;
    public GameObject landmarksHolder;

    /// <summary>
    /// Queue of landmark location names. spawnLandmarks spawns one marker per entry, and
    /// getNextLandmark pops names from the front.
    /// </summary>
    public List<string> landmarks = new List<string>();
    /// <summary>
    /// Objects collected during generation. onSpawnedGridObjects switches them on, registers them
    /// as saveable and then clears the list.
    /// </summary>
    public List<GameObject> objectsToReactivate = new List<GameObject>();

	/// <summary>
	/// Candidate landmark centres keyed by insertion index. spawnLandmarks fills it, and
	/// getLandmarkPos consumes it, removing every entry near each pick.
	/// </summary>
	public Dictionary<int, Vector3> landmarkGrid = new Dictionary<int, Vector3>();

    /// <summary>
    /// Consumed by initRandomObjectSpawners, which asks each non-null entry to spawn its object
    /// once near the end of generation.
    /// </summary>
    public List<RandomObjectSpawner> randomObjectSpawners = new List<RandomObjectSpawner>();
    public List<ObjectPoolSpawner> objectPoolSpawners = new List<ObjectPoolSpawner>();

    /** @} */

    /**
	 * \class Chunk
	 * A data structure to represent a \ref WorldChunk created from a preset.
	 */
    [Serializable]
    public class Chunk {

        /** Data structure to represent a border preset applied to this chunk. */
        [Serializable]
        public class Border {
            /** \ref GridObjectPreset of this border. */
            public GameObject border;
            /** Y rotation of the border by default. */
            public int rotation;
        }

        /** \ref Biome of this chunk. */
		public Biome biome;
		/// <summary>
		/// When set, createPredefinedChunks copies its name into the chunk's locationName.
		/// </summary>
		public LocationPreset locationPreset;
        /// <summary>
        /// Optional decoration placed at the chunk position with its rotation. The nodes of its
        /// grid object preset overwrite the flags of the world nodes under it.
        /// </summary>
        public Chunk.Border border;
		/// <summary>
		/// Written by createPredefinedChunks with the spawned chunk's world position; the border
		/// filler helpers read the position from go instead.
		/// </summary>
		public Vector3 position;
		/// <summary>
		/// The WorldChunk object spawned for this entry. It must be set before the border filler
		/// helpers run, because they read its transform.
		/// </summary>
		public GameObject go = null;
    }

    /** Preset for the creation of this \ref World. */
    public List<WorldGenerator.Chunk> chunkGrid = new List<WorldGenerator.Chunk>();

    /**
	 * \class BigBiome
	 * A special type of \ref Biome which has its own \ref Grid.
	 */
    [Serializable]
    public class BigBiome {
        /** Data structure to save the state of this \ref WorldGenerator::BigBiome "BigBiome". */
        public class SaveState {
			/// <summary>
			/// Biome type used to rebuild the BigBiome, paired with a snapshot of its grid; the big
			/// biome's respawn locations are not part of this state.
			/// </summary>
			public Biome.Type type;
            public WorldGrid.Grid.SaveState gridState;

            public SaveState() {

            }

            /** \brief Gather data to make this structure. */
            public SaveState(WorldGenerator.BigBiome bigBiome) {
				type = bigBiome.type;
                // The grid is captured through WorldGrid.Grid.SaveState, which the constructor
                // builds from the live grid.
                gridState = new WorldGrid.Grid.SaveState(bigBiome.grid);
            }

            /** \brief Loads the state of the \ref Cullable "Cullables" in this \ref WorldGenerator::BigBiome "BigBiome" \ref Grid. */
            public void loadCullables() {
                // Restores only the cullable part. Object grid nodes are loaded separately, by the
                // BigBiome constructor through loadObjectGrid.
                gridState.loadCullables();
            }
        }

		/** What kind of \ref Biome this is. */
		public Biome.Type type;
		/** Grid containing all \ref WorldGrid::GNode "GNodes" and \ref Cullable "Cullables" of this BigBiome. */
		public WorldGrid.Grid grid;

        /** List of locations which could be used as spawn points in a scenario of permanent death in this type of BigBiome. */
        public List<PossibleRespawnLocation> possibleRespawnLocations = new List<PossibleRespawnLocation>();

        /** Constructor creating new BigBiome based on a saved \ref WorldGenerator::BigBiome::SaveState "SaveState". */
        public BigBiome(WorldGenerator.BigBiome.SaveState saveState) {
            type = saveState.type;
            // An empty grid is created first and then filled from the saved grid state, instead of
            // the named world-type grid that the other constructor makes.
            grid = new WorldGrid.Grid();
            saveState.gridState.loadObjectGrid(grid);
        }

        /** Constructor creating new BigBiome based on a given \Ref WorldGrid::Grid::Type "Type" of the grid. */
        public BigBiome(Biome.Type _type) {
            type = _type;
            // The grid is named with the text of the biome enum value and given the world grid
            // type.
            grid = new WorldGrid.Grid(type.ToString(), WorldGrid.Grid.Type.world);
        }
    }

    /** List of BigBiomes in the game. */
    public List<WorldGenerator.BigBiome> bigBiomes = new List<WorldGenerator.BigBiome>();

    /** A container in which the state of a \ref WorldGenerator and its \ref WorldGenerator::BigBiome "BigBiomes" is saved. */
    public class BigBiomeStates {
        /// <summary>
        /// One entry per BigBiome, in the same order as WorldGenerator.bigBiomes at save time.
        /// </summary>
        public List<WorldGenerator.BigBiome.SaveState> bigBiomeStates = new List<WorldGenerator.BigBiome.SaveState>();

        public BigBiomeStates() {
        }

        /** Add State from passed World Generator. */
        public BigBiomeStates(WorldGenerator gen) {
            for (int i = 0; i < gen.bigBiomes.Count; i++) {
                bigBiomeStates.Add(new WorldGenerator.BigBiome.SaveState(gen.bigBiomes[i]));
            }
        }

        /** \brief Create BigBiomes based on saved states. */
        public void loadValues(WorldGenerator gen) {
            // Appends rebuilt biomes without clearing gen.bigBiomes; entries already there stay,
            // and getOrAddBigBiome returns the first entry of any given type.
            for (int i = 0; i < bigBiomeStates.Count; i++) {
                WorldGenerator.BigBiome bigBiome = new WorldGenerator.BigBiome(bigBiomeStates[i]);
                gen.bigBiomes.Add(bigBiome);
            }
        }
    }

    /** A container in which the state of a \ref WorldGenerator is saved */
    public class SaveState {
        /// <summary>
        /// Scene IDs from Core.getIDFrom for the player base, the outside-locations holder and the
        /// roads holder; loadValues turns them back into objects with Core.getGOFromID.
        /// </summary>
        public int playerBaseID = 0;

        public int outsideLocationsGOID = 0;

        public int roadsGOID = 0;

        /** See \ref WorldGenerator::worldChunks. */
        public List<int> worldChunksIDs = new List<int>();

        /** List of \ref WorldChunk::SaveState "SaveStates" based on all \ref WorldChunks in this WorldGenerator. */
        public List<WorldChunk.SaveState> chunkStates = new List<WorldChunk.SaveState>();
        /** See \ref WorldGenerator::locations. */
        public List<int> locationsIDs = new List<int>();

        /// <summary>
        /// IDs of playerRespawnPoints, restored into the same list on load.
        /// </summary>
        public List<int> respawnPointsIDs = new List<int>();

        public SaveState() {
        }

        /** Constructor grabbing data from passed World Generator. */
        public SaveState(WorldGenerator gen) {
            // The ID lists and chunkStates are all built from gen.worldChunks in its order, so
            // chunkStates[i] belongs to the chunk whose ID is worldChunksIDs[i].
            worldChunksIDs = Helpers.getIDsFrom<WorldChunk>(gen.worldChunks);
            locationsIDs = Helpers.getIDsFrom<Location>(gen.locations);
            respawnPointsIDs = Helpers.getIDsFrom<PlayerSpawn>(gen.playerRespawnPoints);

            for (int i = 0; i < gen.worldChunks.Count; i++) {
                chunkStates.Add(new WorldChunk.SaveState(gen.worldChunks[i]));
            }

            playerBaseID = Core.getIDFrom(gen.playerBase);
            outsideLocationsGOID = Core.getIDFrom(gen.OutsideLocationsGO);
            roadsGOID = Core.getIDFrom(gen.RoadsGO);
        }

        /** Set values of passed World Generator based on states in WorldGenerator::SaveState. */
        public void loadValues(WorldGenerator gen) {
            // The lists are replaced, not merged, with components looked up by ID.
            gen.worldChunks = Helpers.getComponentsFromIDs<WorldChunk>(worldChunksIDs);
            gen.locations = Helpers.getComponentsFromIDs<Location>(locationsIDs);
            gen.playerRespawnPoints = Helpers.getComponentsFromIDs<PlayerSpawn>(respawnPointsIDs);

            // Relies on index pairing: state i is applied to the chunk rebuilt from ID i, so both
            // lists must have the same length and order.
            for (int i = 0; i < chunkStates.Count; i++) {
                chunkStates[i].loadValues(gen.worldChunks[i]);
            }

            // The three object references are restored last, after the lists and chunk states.
            gen.playerBase = Core.getGOFromID(playerBaseID);
            gen.OutsideLocationsGO = Core.getGOFromID(outsideLocationsGOID);
            gen.RoadsGO = Core.getGOFromID(roadsGOID);
        }
    }

    /// <summary>
    /// Queues of components that need one init call. initParallaxes runs during onFinished and
    /// clears its queue; initSpriteRandomizers likewise clears the sprite queue after calling init.
    /// </summary>
    public List<Parallax> parallaxesToInit = new List<Parallax>();
    public List<SpriteRandomizer> spriteRandomizersToInit = new List<SpriteRandomizer>();

    /// <summary>
    /// Linear search by type. On a miss it creates a BigBiome with a fresh world-type grid and
    /// appends it, so this method creates at most one entry per type.
    /// </summary>
    public WorldGenerator.BigBiome getOrAddBigBiome(Biome.Type _type) {
        for (int i = 0; i < bigBiomes.Count; i++) {
            if (bigBiomes[i].type == _type) {
                return bigBiomes[i];
            }
        }
        WorldGenerator.BigBiome newBigBiome = new WorldGenerator.BigBiome(_type);
        bigBiomes.Add(newBigBiome);
        return newBigBiome;
    }

    /// <summary>
    /// Returns the first preset of that type, or null; spawnGridObjects uses the result without a
    /// null check.
    /// </summary>
    public Biome getBiomePreset(Biome.Type _type) {
        for (int i = 0; i < biomePresets.Count; i++) {
            if (biomePresets[i].type == _type) {
                return biomePresets[i];
            }
        }
        return null;
    }

    public List<PlayerSpawn> playerRespawnPoints = new List<PlayerSpawn>();
    /// <summary>
    /// A collection buffer: initRespawnLocations moves each entry into the BigBiome it lies in and
    /// then clears the list.
    /// </summary>
    public List<PossibleRespawnLocation> possibleRespawnLocations = new List<PossibleRespawnLocation>();

    /// <summary>
    /// Skips null entries and the border fillers made by createWorldChunk, so only real grid chunks
    /// of the type are returned, in a new list.
    /// </summary>
    public List<WorldChunk> getChunksOfBiome(Biome.Type _type) {
        List<WorldChunk> matchingChunks = new List<WorldChunk>();
        for (int i = 0; i < worldChunks.Count; i++) {
            WorldChunk c = worldChunks[i];
            if (c != null && !c.isBorderChunk && c.biome.type == _type) {
                matchingChunks.Add(c);
            }
        }
        return matchingChunks;
    }

    /// <summary>
    /// When true, every non-null biome preset is a candidate for every chunk, whatever its
    /// difficulty.
    /// </summary>
    public bool biomeTesting = false;

    public bool logMessages = false;

    /// <summary>
    /// Both flags can also be set by the -noScan and -noGridObjs command-line arguments. The first
    /// skips scanPaths; the second skips spawnGridObjects and goes straight to
    /// onSpawnedGridObjects.
    /// </summary>
    public bool dontScanPathfinding = false;
    public bool dontSpawnGridObjects = false;

    /// <summary>
    /// Started in generateWorld and read in onFinished. It stays null on the load path, so no
    /// timing is logged there.
    /// </summary>
    System.Diagnostics.Stopwatch stopwatch;

    private void Start() {
        // Game time stays frozen for the whole of generation; activatePlayer sets the time scale
        // back to 1 once play begins.
        Time.timeScale = 0;

        string[] cmdArgs = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < cmdArgs.Length; i++) {
            if (cmdArgs[i] == "-noScan") {
                dontScanPathfinding = true;
            }
            if (cmdArgs[i] == "-noGridObjs") {
                dontSpawnGridObjects = true;
            }
        }

        // A predefined grid keeps the inspector value of chunkAmount, since its layout comes from
        // chunkGrid. Otherwise the later checks win: smallWorld overrides the tutorial or default
        // count, and verySmallWorld overrides both.
        if (!predefinedGrid) {
			if (Core.Controller.endAfterTutorial) {
				chunkAmount = 3;
			} else {
				chunkAmount = 25;
			}
			if (Core.smallWorld) {
				chunkAmount = 9;
			}
			if (Core.verySmallWorld) {
				chunkAmount = 1;
			}
        }

        Core.Controller.unloadTextures();
        Resources.UnloadUnusedAssets();

        // The loading screen is shown with the main camera off, while the top black overlay fades
        // from opaque to clear over 1.5 seconds.
        Core.UI.loadingScreen.gameObject.SetActive(true);
        Core.UI.blackScreenTop.SetActive(true);
        Core.UI.blackScreenTop.GetComponent<tk2dSprite>().color = new Color(0, 0, 0, 1);
        Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 0), 1.5f);
        Core.CamMain.gameObject.SetActive(false);
        
        // Load path: after 1.6 seconds the save is loaded and the generation chain is skipped. It
        // jumps straight to onFinished and then re-links the pathfinding grids.
        if (Core.loadingGame) {
            Core.UI.loadingScreen.transform.Find("LoadingText").GetComponent<tk2dTextMesh>().text = Language.Get("loading", "UI");

            Core.Controller.Invoke(() => {
                Core.UI.loadingScreen.transform.Find("LoadingText").GetComponent<tk2dTextMesh>().text = Language.Get("loading", "UI");
                Core.saveManager.Load(true);
                
                Core.Player.gameObject.SetActive(true);
                
                finished = true;
                onFinished();
                joinPaths();
            }, 1.6f);
        } else {
			// On a first play the tutorial dream location is queued for the outside-locations
			// spawner before generation starts; onCreatedAllChunks later prepares a dream of the
			// same name.
			if (Core.Player.firstPlay) {
				GameObject dreamGO = Resources.Load("LocationPresets/dream_tutorial_00", typeof(GameObject)) as GameObject;
				Core.outsideLocations.locationsToSpawn.Add(dreamGO);
			}
            Core.resetDialogues();

            Core.UI.loadingScreen.transform.Find("LoadingText").GetComponent<tk2dTextMesh>().text = Language.Get("generatingWorld", "UI");
            // generateWorld starts after 1.6 seconds, or after 0.1 seconds when testing a
            // predefined chunk.
            float time = 1.6f;
            if (testingPredefinedChunk) {
                time = 0.1f;
            }
            Core.Controller.Invoke(generateWorld, time);
        }
    }

    public Location getLocation(string locationName) {
        // Names shorter than five characters return null without searching, which also keeps the
        // Substring call below from getting a negative length. A location matches by exact name,
        // by the name plus _done, or by the name with its last five characters cut; for camp_done
        // the last test compares against camp.
        if (locationName.Length < 5) {
            return null;
        } else {
            for (int i = 0; i < locations.Count; i++) {
                if (locations[i] != null) {
                    if (locations[i].name == locationName || locations[i].name == locationName + "_done" || locations[i].name == locationName.Substring(0, locationName.Length - 5)) {
                        return locations[i];
                    }
                }
            }
            return null;
        }
    }

    public PlayerSpawn getRandomPlayerSpawn(Biome.Type biomeType) {
        // Keeps the respawn points whose position lies in a biome of the requested type and picks
        // one at random; returns null if none qualify.
        List<PlayerSpawn> spawns = new List<PlayerSpawn>();
        for (int i = 0; i < playerRespawnPoints.Count; i++) {
            PlayerSpawn spawn = playerRespawnPoints[i];
            if (spawn != null) {
                Biome biome = Biome.getBiomeAtPos(spawn.transform.position);
                if (biome != null && biome.type == biomeType) {
                    spawns.Add(spawn);
                }
            }
        }
        if (spawns.Count > 0) {
            return spawns[UnityEngine.Random.Range(0, spawns.Count)];
        }
        return null;
    }

    public void generateWorld() {
        stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        if (logMessages) {
            Debug.Log("1. Start World gen at " + Time.realtimeSinceStartup);
        }

        // The holder is created first because every chunk, border marker and landmark below is
        // parented to it, and it is registered as saveable.
        WorldChunksGO = Core.AddPrefab("Dummies/SaveableObject", Vector3.zero, Quaternion.identity, null, false);
        WorldChunksGO.gameObject.name = "WorldChunks";

        Core.addToSaveable(WorldChunksGO, false, true);

		// Mark every location preset as not spawned yet.
		for (int i = 0; i < locationPresets.Count; i++) {
			// spawned lives on the shared preset objects, so a value left from an earlier
			// generation would otherwise carry over into this one.
			if (locationPresets[i] != null) {
				locationPresets[i].spawned = false;
			}
		}

		// Mark every must-spawn location preset as not spawned yet.
		for (int i = 0; i < mustSpawnLocations.Count; i++) {
			if (mustSpawnLocations[i] != null) {
				mustSpawnLocations[i].spawned = false;
			}
		}

		// The predefined layout is built by a coroutine and the random one by recursive calls;
		// both end in onCreatedAllChunks.
		if (predefinedGrid) {
            StartCoroutine(createPredefinedChunks());
        } else {
            createNextWorldChunk();
        }

        // Testing mode adds one chunkSize square of world nodes at the origin, on top of whatever
        // the chunk step creates.
        if (testingPredefinedChunk) {
            Core.WorldGrid.currentGrid.createNodesAt(new Vector3(0, 0, 0), chunkSize, chunkSize);
        }

    }

    public bool predefinedGrid = false;

    public WorldPreset presetOverride = null;
    public bool useRandomWorldPreset = false;
    public bool testingPredefinedChunk = false;

	public void respawnAllEnemies() {
		// Despawns every character through the spawner first, then asks each chunk to respawn its
		// own.
		Core.CharacterSpawner.despawnCharacters();
		for (int i = 0; i < worldChunks.Count; i++) {
			if (worldChunks[i] != null) {
				worldChunks[i].respawnCharacters();
			}
		}
	}

	public void spawnMiscObjects() {
		// Switches Core.WorldGrid to the World grid first, so each chunk's misc objects are placed
		// while that grid is current.
		Core.WorldGrid.setGrid("World");
		for (int i = 0; i < worldChunks.Count; i++) {
			worldChunks[i].spawnMiscObjects();
		}
	}

    /// <summary>
    /// Makes a filler chunk of the given footprint around pos. The BoxCollider is resized to sizeX
    /// by sizeZ with height 1, and the chunk is flagged as a border chunk so getChunksOfBiome skips
    /// it. It is appended to worldChunks, so it also takes part in population and in the per-chunk
    /// spawn loops.
    /// </summary>
    public void createWorldChunk(Vector3 pos, float sizeX, float sizeZ, Biome biome) {
        WorldChunk worldChunk = Core.AddPrefab("WorldChunk", pos, Quaternion.identity, WorldChunksGO, false).GetComponent<WorldChunk>();
        worldChunk.GetComponent<BoxCollider>().size = new Vector3(sizeX, 1, sizeZ);
        worldChunk.isBorderChunk = true;
        worldChunks.Add(worldChunk);
        worldChunk.biome = biome;
    }

    void createGNodesForBordersCornersForChunk(WorldGenerator.Chunk chunk) {
        // Fills the four diagonal neighbours of a chunk. Each probe is 0.75 chunkSize out on both
        // axes, the centre of a half-size square touching the chunk corner; with chunkSize 6000, a
        // chunk at the origin probes points such as (-4500, 0, 4500). A patch is made only where
        // Core.WorldGrid.getGNode finds no node, so real chunks and earlier patches are not
        // covered twice. Object nodes go into the current object grid, which the caller sets to
        // this chunk's big biome.
        Vector3 pos = chunk.go.transform.position;

        // The position labels follow the sign of the offsets, not a fixed compass; bottomLeft, for
        // example, is negative x and positive z.
        Vector3 bottomLeftPos = pos + new Vector3(-chunkSize * 0.75f, 0, chunkSize * 0.75f);
        WorldGrid.GNode bottomLeftGNode = Core.WorldGrid.getGNode(bottomLeftPos, false);
        if (bottomLeftGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(bottomLeftPos, chunkSize / 2, chunkSize / 2);
            // The filler collider and the world node square use fixed sizes, not chunkSize, while
            // the object nodes use chunkSize / 2.
            createWorldChunk(bottomLeftPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(bottomLeftPos, 3000, 3000);
            // It is the parent chunk's object that is registered as saveable here, not the new
            // filler chunk.
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 topLeftPos = pos + new Vector3(chunkSize * 0.75f, 0, chunkSize * 0.75f);
        WorldGrid.GNode topLeftGNode = Core.WorldGrid.getGNode(topLeftPos, false);
        if (topLeftGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(topLeftPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(topLeftPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(topLeftPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
        Vector3 bottomRightPos = pos + new Vector3(-chunkSize * 0.75f, 0, -chunkSize * 0.75f);
        WorldGrid.GNode bottomRightGNode = Core.WorldGrid.getGNode(bottomRightPos, false);
        if (bottomRightGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(bottomRightPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(bottomRightPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(bottomRightPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
        Vector3 topRightPos = pos + new Vector3(chunkSize * 0.75f, 0, -chunkSize * 0.75f);
        WorldGrid.GNode topRightGNode = Core.WorldGrid.getGNode(topRightPos, false);
        if (topRightGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(topRightPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(topRightPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(topRightPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
    }

    void createGNodesForBordersForChunk(WorldGenerator.Chunk chunk) {
        // Fills the four side neighbours with strips. Each strip centre sits 0.75 chunkSize out,
        // so a strip chunkSize long and chunkSize / 2 deep reaches from the chunk edge to half a
        // chunk beyond it. With chunkSize 6000 the bottom probe is (0, 0, 4500) and the strip
        // spans z 3000 to 6000. Sides that already have a node are left alone.
        Vector3 pos = chunk.go.transform.position;

        Vector3 bottomPos = pos + new Vector3(0, 0, chunkSize * 0.75f);
        WorldGrid.GNode bottomGNode = Core.WorldGrid.getGNode(bottomPos, false);
        if (bottomGNode == null) {
            // Bottom and top strips are long along x, left and right strips along z; the object
            // node dimensions and the fixed collider sizes swap together.
            Core.WorldGrid.currentObjectGrid.createGNodesAt(bottomPos, chunkSize, chunkSize / 2);
            createWorldChunk(bottomPos, 6000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(bottomPos, 6000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 leftPos = pos + new Vector3(-chunkSize * 0.75f, 0, 0);
        WorldGrid.GNode leftGNode = Core.WorldGrid.getGNode(leftPos, false);
        if (leftGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(leftPos, chunkSize / 2, chunkSize);
            createWorldChunk(leftPos, 3000, 6000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(leftPos, 3000, 6000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 rightPos = pos + new Vector3(chunkSize * 0.75f, 0, 0);
        WorldGrid.GNode rightGNode = Core.WorldGrid.getGNode(rightPos, false);
        if (rightGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(rightPos, chunkSize / 2, chunkSize);
            createWorldChunk(rightPos, 3000, 6000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(rightPos, 3000, 6000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 topPos = pos + new Vector3(0, 0, -chunkSize * 0.75f);
        WorldGrid.GNode topGNode = Core.WorldGrid.getGNode(topPos, false);
        if (topGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(topPos, chunkSize, chunkSize / 2);
            createWorldChunk(topPos, 6000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(topPos, 6000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
    }

    void createGNodesForMiddleBordersForChunk(WorldGenerator.Chunk chunk) {
        // Probes two points on each side, 1500 either side of that side's middle and 0.75
        // chunkSize out, and fills each point that still has no node with a half-chunk square. It
        // runs after the side and corner passes, so it only patches points those passes left
        // uncovered.
        Vector3 pos = chunk.go.transform.position;

        // The offsets along the side are a fixed 1500 rather than a fraction of chunkSize.
        Vector3 rightUpPos = pos + new Vector3(chunkSize * 0.75f, 0, 1500);
        WorldGrid.GNode rightUpGNode = Core.WorldGrid.getGNode(rightUpPos, false);
        if (rightUpGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(rightUpPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(rightUpPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(rightUpPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 rightDownPos = pos + new Vector3(chunkSize * 0.75f, 0, -1500);
        WorldGrid.GNode rightDownGNode = Core.WorldGrid.getGNode(rightDownPos, false);
        if (rightDownGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(rightDownPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(rightDownPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(rightDownPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 upLeftPos = pos + new Vector3(1500, 0, -chunkSize * 0.75f);
        WorldGrid.GNode upLeftGNode = Core.WorldGrid.getGNode(upLeftPos, false);
        if (upLeftGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(upLeftPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(upLeftPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(upLeftPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
        Vector3 upRightPos = pos + new Vector3(-1500, 0, -chunkSize * 0.75f);
        WorldGrid.GNode upRightGNode = Core.WorldGrid.getGNode(upRightPos, false);
        if (upRightGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(upRightPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(upRightPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(upRightPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 leftUpPos = pos + new Vector3(-chunkSize * 0.75f, 0, 1500);
        WorldGrid.GNode leftUpGNode = Core.WorldGrid.getGNode(leftUpPos, false);
        if (leftUpGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(leftUpPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(leftUpPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(leftUpPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
        Vector3 leftDownPos = pos + new Vector3(-chunkSize * 0.75f, 0, -1500);
        WorldGrid.GNode leftDownGNode = Core.WorldGrid.getGNode(leftDownPos, false);
        if (leftDownGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(leftDownPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(leftDownPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(leftDownPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 downRightPos = pos + new Vector3(-1500, 0, chunkSize * 0.75f);
        WorldGrid.GNode downRightGNode = Core.WorldGrid.getGNode(downRightPos, false);
        if (downRightGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(downRightPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(downRightPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(downRightPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }

        Vector3 downLeftPos = pos + new Vector3(1500, 0, chunkSize * 0.75f);
        WorldGrid.GNode downLeftGNode = Core.WorldGrid.getGNode(downLeftPos, false);
        if (downLeftGNode == null) {
            Core.WorldGrid.currentObjectGrid.createGNodesAt(downLeftPos, chunkSize / 2, chunkSize / 2);
            createWorldChunk(downLeftPos, 3000, 3000, chunk.biome);
            Core.WorldGrid.currentGrid.createNodesAt(downLeftPos, 3000, 3000);
            Core.addToSaveable(chunk.go, false, false);
        }
    }

    /** \addtogroup coroutines
	 * @{
	 */

	/**
	 * \brief Places \ref Biome "Biomes" at points in \ref chunkGrid.
	 * \details
	 * Converted to be a IENumerator to not keep main thread suspended for fluid loading.
	 */
	private IEnumerator createPredefinedChunks() {

        if (logMessages) {
            Debug.Log("2. Start creating chunks at " + Time.realtimeSinceStartup);
        }

        // chunkGrid comes from the explicit override first, else from a random preset when
        // requested, else stays as set in the inspector. The list is copied, but its Chunk entries
        // are the preset's own objects, so the position and go written below land in the preset's
        // entries too.
        if (presetOverride != null) {
            chunkGrid = new List<WorldGenerator.Chunk>(presetOverride.chunkGrid);
        } else if (useRandomWorldPreset) {
            List<WorldPreset> worldPresets = new List<WorldPreset>();
            
            // Only prefabs under Resources/WorldPresets whose WorldPreset is marked as random are
            // candidates, and one of them is picked uniformly.
            UnityEngine.Object[] _worldPresets = Resources.LoadAll("WorldPresets", typeof(GameObject));
            for (int i = 0; i < _worldPresets.Length; i++) {
                var _worldPreset = (_worldPresets[i] as GameObject).GetComponent<WorldPreset>();
                if (_worldPreset != null && _worldPreset.isRandomPreset) {
                    worldPresets.Add(_worldPreset);
                }
            }
            
            WorldPreset randomPreset = worldPresets[UnityEngine.Random.Range(0, worldPresets.Count)];
            chunkGrid = new List<WorldGenerator.Chunk>(randomPreset.chunkGrid);
        }
        
        // First pass creates one WorldChunk per entry, laid out row by row. Entries without a
        // biome still get a chunk object, but its collider is disabled and it gets no nodes and is
        // not added to worldChunks.
        for (int i = 0; i < chunkGrid.Count; i++) {
            // The position is column and row times chunkSize, shifted back by half the grid width
            // and forward by half a chunk, so chunk centres are symmetric about the origin. With
            // chunkSize 6000 and chunkAmount 9 the net shift is 9000 - 3000 = 6000, so columns 0,
            // 1 and 2 sit at x -6000, 0 and 6000.
            var chunk = Core.AddPrefab("WorldChunk", new Vector3(chunkColumn * chunkSize, 0, chunkRow * chunkSize) - new Vector3(chunkSize / 2 * Mathf.Sqrt(chunkAmount), 0, chunkSize / 2 * Mathf.Sqrt(chunkAmount)) + new Vector3(chunkSize / 2, 0, chunkSize / 2), Quaternion.identity, WorldChunksGO, false).GetComponent<WorldChunk>();
            chunkGrid[i].position = chunk.transform.position;
            chunkGrid[i].go = chunk.gameObject;
            if (chunkGrid[i].biome != null) {
                // currentObjectGrid must point to this biome's grid before createGNodesAt, because
                // that call writes into whichever grid is current.
                Core.WorldGrid.currentObjectGrid = getOrAddBigBiome(chunkGrid[i].biome.type).grid;
                Core.WorldGrid.currentObjectGrid.createGNodesAt(chunkGrid[i].position, chunkSize, chunkSize);
                Core.WorldGrid.currentGrid.createNodesAt(chunkGrid[i].position, chunkSize, chunkSize);

                Core.addToSaveable(chunkGrid[i].go, false, false);
                worldChunks.Add(chunk);
                chunk.biome = chunkGrid[i].biome;
                if (chunkGrid[i].locationPreset != null) {
                    chunk.locationName = chunkGrid[i].locationPreset.name;
                }
            } else {
                chunk.GetComponent<Collider>().enabled = false;
            }
            chunkColumn++;
            if (chunkColumn == Mathf.Sqrt(chunkAmount)) {
                chunkRow += 1;
                chunkColumn = 0;
            }
            currentChunk++;
        }
        
        // The filler passes run only after every chunk has nodes, so their getGNode checks see all
        // real chunks and fillers go only where no chunk is. The order is sides, then corners,
        // then middles, and each pass reselects the chunk's big biome grid first.
        for (int i = 0; i < chunkGrid.Count; i++) {
            if (chunkGrid[i].biome != null) {
                Core.WorldGrid.currentObjectGrid = getOrAddBigBiome(chunkGrid[i].biome.type).grid;
                createGNodesForBordersForChunk(chunkGrid[i]);
            }
        }

        for (int i = 0; i < chunkGrid.Count; i++) {
            if (chunkGrid[i].biome != null) {
                Core.WorldGrid.currentObjectGrid = getOrAddBigBiome(chunkGrid[i].biome.type).grid;
                createGNodesForBordersCornersForChunk(chunkGrid[i]);
            }
        }

        for (int i = 0; i < chunkGrid.Count; i++) {
            if (chunkGrid[i].biome != null) {
                Core.WorldGrid.currentObjectGrid = getOrAddBigBiome(chunkGrid[i].biome.type).grid;
                createGNodesForMiddleBordersForChunk(chunkGrid[i]);
            }
        }

		// Cursor and counter are reset so the border loop below computes the same position for
		// each index as the creation loop did.
		chunkRow = 0;
        chunkColumn = 0;
        currentChunk = 0;

        if (logMessages) {
            Debug.Log("3. Start creating borders at " + Time.realtimeSinceStartup);
        }

        for (int i = 0; i < chunkGrid.Count; i++) {
            if (chunkGrid[i].border != null && chunkGrid[i].border.border != null) {
                Vector3 borderPos = new Vector3(chunkColumn * chunkSize, 0, chunkRow * chunkSize) - new Vector3(chunkSize / 2 * Mathf.Sqrt(chunkAmount), 0, chunkSize / 2 * Mathf.Sqrt(chunkAmount)) + new Vector3(chunkSize / 2, 0, chunkSize / 2);
                // The marker is rotated by the border's Y rotation and set to show, from the
                // start, a map element that keeps that rotation.
                LocationMarker locationMarker = Core.AddPrefab("LocationMarker", borderPos, Quaternion.Euler(0, chunkGrid[i].border.rotation, 0), WorldChunksGO, true).GetComponent<LocationMarker>();
                locationMarker.addMapElement = true;
                locationMarker.mapElementNoRandomRot = true;
                locationMarker.showMapElementByDefault = true;
                // Waits for the scene to finish spawning before its nodes are edited, so borders
                // are built strictly one after another.
                yield return locationMarker.StartCoroutine(locationMarker.spawnScene(chunkGrid[i].border.border.name, WorldChunksGO));
                GridObjectPreset dummyPreset = Core.WorldGrid.gridObjectsDatabase.getPreset(chunkGrid[i].border.border.name);
                if (dummyPreset != null) {
                    for (int k = 0; k < dummyPreset.gNodes.Count; k++) {
                        WorldGrid.GNode dummyGNode = dummyPreset.gNodes[k];
                        // Each preset node position is a 2D (x, z) offset, turned by
                        // Core.rotatePoint by the negative border rotation around zero so the node
                        // flags line up with the rotated scene.
                        Vector2 truePos = Core.rotatePoint(dummyGNode.position, Vector2.zero, -chunkGrid[i].border.rotation);
                        // getGNode is called with true here, unlike the false used by the filler
                        // helpers; a node it returns gets the preset node's empty and blocking
                        // flags copied over.
                        WorldGrid.GNode worldGNode = Core.WorldGrid.getGNode(borderPos + new Vector3(truePos.x, 0, truePos.y), true);
                        if (worldGNode != null) {
                            worldGNode.empty = dummyGNode.empty;
                            worldGNode.blocksObjects = dummyGNode.blocksObjects;
                            worldGNode.blocksCharacters = dummyGNode.blocksCharacters;
                        }
                    }
                }
            }
            chunkColumn++;
            if (chunkColumn == Mathf.Sqrt(chunkAmount)) {
                chunkRow += 1;
                chunkColumn = 0;
            }
            currentChunk++;
        }

        if (logMessages) {
            Debug.Log("4. Created chunks at " + Time.realtimeSinceStartup);
        }

        for (int i = 0; i < 5; i++) {
            yield return 0; //wait for objects to register to cullables
        }
        
        // Creation ends by starting onCreatedAllChunks, the same continuation the random path
        // uses.
        StartCoroutine(onCreatedAllChunks());

    }
	/** @} */ // End of doxygen coroutines label

	/**
	* \brief Creates one \ref WorldChunk and its \ref WorldGrid::Grid etc.
	*/
	public void createNextWorldChunk() {
        // Recursive: each call makes one chunk and calls itself until currentChunk reaches
        // chunkAmount, so all chunks are built in one frame and the recursion is chunkAmount deep.
        // The final call schedules onCreatedAllChunks 0.2 seconds later.
        if (currentChunk != chunkAmount) {
            Core.Controller.unloadTextures();
            
            WorldChunk newChunk = Core.AddPrefab("WorldChunk", new Vector3(chunkColumn * chunkSize, 0, chunkRow * chunkSize) - new Vector3(chunkSize / 2 * Mathf.Sqrt(chunkAmount), 0, chunkSize / 2 * Mathf.Sqrt(chunkAmount)) + new Vector3(chunkSize / 2, 0, chunkSize / 2), Quaternion.identity, WorldChunksGO, false).GetComponent<WorldChunk>();
            worldChunks.Add(newChunk);
            // Random chunks get world nodes only; this path creates no object nodes and runs no
            // border filler passes.
            Core.WorldGrid.currentGrid.createNodesAt(newChunk.transform.position, chunkSize, chunkSize);
            
            Core.addToSaveable(newChunk.gameObject, false, false);
            
            chunkColumn++;
            if (chunkColumn == Mathf.Sqrt(chunkAmount)) {
                chunkRow++;
                chunkColumn = 0;
            }
            
            // Difficulty comes from the distance to the origin: under 9000 gives 1, 9000 to 50000
            // gives 2, and anything beyond stays 0. A chunk at distance 16970, for example, falls
            // in difficulty 2. The cursor has already moved on, so the position is read from
            // newChunk itself.
            int difficulty = 0;
            float distance = Core.trueDistance(newChunk.transform.position, new Vector3(0, 0, 0));

            if (distance >= 0 && distance < 9000)
                difficulty = 1;
            if (distance >= 9000 && distance <= 50000)
                difficulty = 2;

            List<Biome> biomePossibilities = new List<Biome>();

			for (int i = 0; i < biomePresets.Count; i++) {

				if (biomePresets[i] != null) {
					
					if (biomePresets[i].difficulty == difficulty || biomeTesting) {
						biomePossibilities.Add(biomePresets[i]);
                    }
				}
			}

            // The central flag is tested before currentChunk is incremented, so it marks the chunk
            // with index chunkAmount / 2: index 12 of 25, which is row 2 column 2 of a 5x5 grid,
            // or index 4 of 9. getNotPopulatedChunkOfDifficulty never assigns a must-spawn
            // location to it.
            if (currentChunk == (chunkAmount / 2)) {
                newChunk.centralChunk = true;
            }

            // The biome is picked uniformly among the candidates of matching difficulty.
            newChunk.biome = biomePossibilities[UnityEngine.Random.Range(0, biomePossibilities.Count)];
            currentChunk++;
            createNextWorldChunk();
        } else {
            Core.Controller.Invoke(() => {
                StartCoroutine(onCreatedAllChunks());
            }, 0.2f);
        }

    }
	
    public IEnumerator onCreatedAllChunks() {
        // On a first play without skipping the tutorial, this only starts preparing the dream and
        // does not call onPrepareTutorial itself. Otherwise it clears firstPlay and goes straight
        // on to population. The single yield only serves to make it a coroutine.
        if (Core.Player.firstPlay && !Core.skipTutorial) {
            Core.dreams.wantToDream = true;
            Core.dreams.StartCoroutine(Core.dreams.prepareDream("dream_tutorial_00", 0));
        } else {
            Core.Player.firstPlay = false;
            onPrepareTutorial();
        }

        yield return 0;
    }

	/**
	 * \brief On prepare Tutorial.
	 */
	public void onPrepareTutorial() {
        Core.Controller.unloadTextures();

        // A copy, not an alias: population removes entries from this list while worldChunks stays
        // whole.
        notPopulatedWorldChunks = new List<WorldChunk>(worldChunks);

        // Must run after the queue is filled, since candidate chunks are taken from it.
        if (!predefinedGrid) //If not predefined, assign MustSpawn Locations
            assignMustSpawnLocations();

        if (logMessages) {
            Debug.Log("5. Start populating chunks at " + Time.realtimeSinceStartup);
        }

        populateNextWorldChunk();
    }
	/**
	 * \brief Assigns the must spawn locations.
	 */
	private void assignMustSpawnLocations() {
        if (mustSpawnLocations != null) {
            // Goes from the last preset to the first; the order only decides which presets miss
            // out when candidates run short. Setting locationName takes the chunk out of the
            // candidate set, so no chunk gets two presets.
            for (int i = mustSpawnLocations.Count - 1; i >= 0; i--) {
                if (mustSpawnLocations[i] != null) {

                    WorldChunk c = getNotPopulatedChunkOfDifficulty(mustSpawnLocations[i].difficulty);
                    if (c != null) {
                        c.locationName = mustSpawnLocations[i].name;
                    }
                }
            }
        }
    }

	/**
	 * \brief Gets the not populated chunk of difficulty.
	 * \param difficulty The difficulty.
	 * \return The not populated chunk of difficulty.
	 */
	private WorldChunk getNotPopulatedChunkOfDifficulty(int difficulty) {
        // A candidate's biome must have the requested difficulty, its locationName must still be
        // empty and it must not be the central chunk. One is chosen uniformly, or null is returned
        // if none qualify.
        List<WorldChunk> possibilities = new List<WorldChunk>();
        for (int i = 0; i < notPopulatedWorldChunks.Count; i++) {
            if (notPopulatedWorldChunks[i].biome.difficulty == difficulty && notPopulatedWorldChunks[i].locationName == string.Empty && !notPopulatedWorldChunks[i].centralChunk) {
                possibilities.Add(notPopulatedWorldChunks[i]);
            }
        }
        if (possibilities.Count > 0) {
            return possibilities[UnityEngine.Random.Range(0, possibilities.Count)];
        }
        return null;
    }

	/**
	 * \brief Populate the next world chunk.
	 */
	public void populateNextWorldChunk() {
        if (notPopulatedWorldChunks.Count > 0) {
            // Populates one chunk per call. The chunk calls this method again when it finishes
            // (WorldChunk.OnSpawnLocation), until the list is empty and onLoadedAllChunks runs.
            var _chunk = notPopulatedWorldChunks[UnityEngine.Random.Range(0, notPopulatedWorldChunks.Count)];
            // The chosen chunk leaves the queue right after its populate call returns.
            if (_chunk != null) {
                _chunk.populate();
                notPopulatedWorldChunks.Remove(_chunk);
            }
        }
        else {
            // Reached only on a call made with an empty queue, which is the call that follows the
            // last chunk's population.
            StartCoroutine(onLoadedAllChunks());
        }
    }

	/**
	 * \brief Connect roads.
	 * \return Coroutine.
	 */
	IEnumerator connectRoads() {
        if (logMessages) {
            Debug.Log("7. Connect roads at " + Time.realtimeSinceStartup);
        }

        // While roads are planned, nearest-node lookups may reach 2400 units; scanPaths lowers
        // this to 60 for the final graphs.
        Core.Pathfinding.maxNearestNodeDistance = 2400;
        // Builds a coarse 100 by 100 grid of 800-unit nodes (80000 units across) centred on this
        // object, with every collision and height test turned off, and scans it so road connectors
        // can path across the world.
        roadGraph = AstarPath.active.astarData.CreateGraph(typeof(GridGraph)) as GridGraph;
        roadGraph.center = this.transform.position;
        roadGraph.neighbours = NumNeighbours.Eight;
        roadGraph.nodeSize = 800;
        roadGraph.width = 100;
        roadGraph.depth = 100;
        roadGraph.UpdateSizeFromWidthDepth();
        roadGraph.cutCorners = false;
        roadGraph.collision.diameter = 1;
        roadGraph.collision.collisionCheck = false;
        roadGraph.collision.heightCheck = false;
        roadGraph.collision.heightMask = 0;
        roadGraph.collision.unwalkableWhenNoGround = false;
        AstarPath.active.astarData.AddGraph(roadGraph);
        // AstarPath.Scan scans every graph present, and at this point only the road graph has been
        // added by this class; the final graphs come later, from createGraphs.
        AstarPath.active.Scan();
        Core.WorldGrid.occupyRoadGraph();
        // Road connection starts from the player base's first connector if there is a base, else
        // from the first unconnected road. On both branches onConnectedRoads is not called here,
        // so the continuation has to come from the road connection side; with neither, it goes
        // straight on.
        if (playerBase != null) {
            playerBase.transform.Find("RoadConnectors").GetChild(0).GetComponent<RoadConnector>().connectRoad();
        } else if (unconnectedRoads.Count > 0) {
            unconnectedRoads[0].connectRoad();
            yield return 0;
        } else {
            onConnectedRoads();
        }
    }

    /**
		 * \brief Activate all locations.
		 */
    private void activateAllLocations() {
        // Switches on both the locations registered here and every location in the
        // outside-locations spawner's dictionary, skipping destroyed ones.
        for (int i = 0; i < locations.Count; i++) {
            if (locations[i] != null) {
                locations[i].gameObject.SetActive(true);
            }
        }
        for (int i = 0; i < Core.outsideLocations.spawnedLocations.Count; i++) {
            Location loc = Core.outsideLocations.spawnedLocations.Values.ElementAt(i);
            if (loc != null) {
                loc.gameObject.SetActive(true);
            }
        }
    }

	/**
	 * \brief Joins the paths.
	 */
	public void joinPaths() {
        // Re-applies the automatic grid linking used by createGraphs (linking on, 50-unit limit)
        // to every graph and reruns its post-scan step; the load path calls this right after the
        // save is loaded instead of scanning.
        for (int i = 0; i < AstarPath.active.graphs.Length; i++) {
            (AstarPath.active.graphs[i] as GridGraph).autoLinkGrids = true;
            (AstarPath.active.graphs[i] as GridGraph).autoLinkDistLimit = 50f;
            (AstarPath.active.graphs[i] as GridGraph).OnPostScan(AstarPath.active);
        }
    }

	/**
	 * \brief Scan paths.
	 */
	public void scanPaths() {
		if (logMessages) {
			Debug.Log("13. Scan pathfinding at " + Time.realtimeSinceStartup);
		}
		// The order matters: the nearest-node limit and the nine tile graphs are set up first,
		// then textures are unloaded and garbage is collected to free memory before every graph is
		// scanned.
		Core.Pathfinding.maxNearestNodeDistance = 60;
        createGraphs();
        Core.Controller.unloadTextures();
        GC.Collect();
        AstarPath.active.Scan();
    }

	/**
	 * \brief Creates the recast graph.
	 */
	private void createRecastGraph() {
        // Adds a tiled, dynamic recast graph with 32-unit cells over a forced 10000 by 500 by
        // 10000 bound. It rasterises colliders and meshes but not terrain or trees, and uses the
        // same fixed layer mask as the grid graphs.
        RecastGraph recastGraph = AstarPath.active.astarData.CreateGraph(typeof(RecastGraph)) as RecastGraph;
        recastGraph.cellSize = 32;
        recastGraph.cellHeight = 2f;
        recastGraph.useTiles = true;
        recastGraph.editorTileSize = 32;
        recastGraph.walkableHeight = 8f;
        recastGraph.rasterizeColliders = true;
        recastGraph.rasterizeMeshes = true;
        recastGraph.rasterizeTerrain = false;
        recastGraph.dynamic = true;
        recastGraph.rasterizeTrees = false;
        recastGraph.forcedBoundsSize = new Vector3(10000, 500, 10000);
        LayerMask _graph_mask = 25198592;
        recastGraph.mask = _graph_mask;
        AstarPath.active.astarData.AddGraph(recastGraph);
    }

    private void createGraphs() {
        // Splits a 36000-unit square into a 3 by 3 set of grid graphs. Worked through: oneTileSize
        // = 36000 / 3 = 12000, tileWidth = 12000 / 40 = 300 nodes, and actualOneTileSize = 300 *
        // 40 = 12000. The integer division keeps the tile size a whole multiple of the node size.
        int nodeSize = 40;
        int tileCount = 9;
        int allTilesSize = 36000;
        int oneTileSize = allTilesSize / (int)Mathf.Sqrt(tileCount);
        int tileWidth = oneTileSize / nodeSize;
        int actualOneTileSize = nodeSize * tileWidth;
        int rows = 0;
        int cols = 0;
        for (int i = 0; i < tileCount; i++) {
            GridGraph gridGraph = AstarPath.active.astarData.CreateGraph(typeof(GridGraph)) as GridGraph;
            gridGraph.neighbours = NumNeighbours.Eight;
            gridGraph.nodeSize = nodeSize;
            gridGraph.width = tileWidth;
            gridGraph.depth = tileWidth;
            // Centres step by one tile: rows 0, 1 and 2 give x -12000, 0 and 12000, and cols 0, 1
            // and 2 give z 12000, 0 and -12000. The nine tiles therefore meet edge to edge around
            // the origin, and autoLinkGrids can join neighbouring tiles within 50 units.
            gridGraph.center = new Vector3(actualOneTileSize * rows - actualOneTileSize, 0, -actualOneTileSize * cols + actualOneTileSize);
            gridGraph.UpdateSizeFromWidthDepth();
            LayerMask _graph_mask = 25198592;
            gridGraph.collision.mask = _graph_mask;
            gridGraph.collision.heightMask = _graph_mask;
            gridGraph.autoLinkGrids = true;
            gridGraph.autoLinkDistLimit = 50f;
            gridGraph.collision.unwalkableWhenNoGround = false;
            AstarPath.active.astarData.AddGraph(gridGraph);
            // rows is the x index and wraps after three, at which point cols, the z index,
            // advances.
            rows++;
            if (rows == Mathf.Sqrt(tileCount)) {
                cols++;
                rows = 0;
            }
        }
    }

    // BEGIN: Landmarks

    private Vector3 getLandmarkPos() {
        // Returns Vector3.zero as a no-space-left signal when the grid is empty. Otherwise it
        // picks a random centre, removes every centre within 6000 of it, the pick itself included,
        // and jitters the result by up to 300 on x and z. No grid centre is closer than 3000 to
        // the origin, so a real result is never zero.
        if (landmarkGrid.Count == 0) {
            return Vector3.zero;
        }
        int id = UnityEngine.Random.Range(0, landmarkGrid.Count);
        Vector3 pos = landmarkGrid.Values.ElementAt(id);
        removePossibleLandmarkPositionsNear(pos);
        float rad = 300;
        return pos + new Vector3(UnityEngine.Random.Range(-rad, rad), 0, UnityEngine.Random.Range(-rad, rad));
    }

    private void removePossibleLandmarkPositionsNear(Vector3 destPos) {
        // Counts down from the last index, removing by key each centre whose Core.trueDistance to
        // destPos is under 6000.
        for (int i = landmarkGrid.Count - 1; i >= 0; i--) {
            if (Core.trueDistance(destPos, landmarkGrid.Values.ElementAt(i)) < 6000) {
                landmarkGrid.Remove(landmarkGrid.Keys.ElementAt(i));
            }
        }
    }

    private IEnumerator spawnLandmark(string landmarkName) {
        // Stops without spawning when no centre is left. An empty name leaves the marker's
        // locationName as the prefab set it.
        Vector3 destPos = getLandmarkPos();
        if (destPos == Vector3.zero) {
            yield break;
        }

        LocationMarker locationMarker = Core.AddPrefab("LocationMarker", destPos, Quaternion.identity, WorldChunksGO, true).GetComponent<LocationMarker>();
        if (landmarkName != string.Empty) {
            locationMarker.locationName = landmarkName;
        }
        yield return locationMarker.StartCoroutine(locationMarker.spawnLocation(WorldChunksGO, false));
    }

    private IEnumerator spawnLandmarks() {
        // Builds the candidate centres from two lattices. The first takes x from -9000 in steps of
        // 6000 (4 values) and z from -9000 in steps of 3000 (7 values); the second swaps the axes.
        // The 16 points with both coordinates among -9000, -3000, 3000 and 9000 appear in both
        // lattices, and ContainsValue skips the repeats. An empty grid therefore ends with 28 + 28
        // - 16 = 40 centres, keyed 0 to 39.
        Vector3 startPos = new Vector3(-9000, 0, -9000);
        int id = 0;
        for (int i = 0; i < 4; i++) {
            for (int j = 0; j < 7; j++) {
                Vector3 destPos = startPos + new Vector3(i * 6000, 0, j * 3000);
                if (!landmarkGrid.ContainsValue(destPos)) {
                    landmarkGrid.Add(id, destPos);
                    id++;
                }
            }
        }
        for (int i = 0; i < 4; i++) {
            for (int j = 0; j < 7; j++) {
                Vector3 destPos = startPos + new Vector3(j * 3000, 0, i * 6000);
                if (!landmarkGrid.ContainsValue(destPos)) {
                    landmarkGrid.Add(id, destPos);
                    id++;
                }
            }
        }
        // Landmarks spawn one after another, each waiting for the previous marker's location. Each
        // pick clears the centres within 6000, so later landmarks are skipped once the grid runs
        // out.
        for (int i = 0; i < landmarks.Count; i++) {
            yield return StartCoroutine(spawnLandmark(landmarks[i]));
        }
    }

    public string getNextLandmark() {
        // Pops from the front of the queue; an empty string means none are left.
        if (landmarks.Count > 0) {
            string landmark = landmarks[0];
            landmarks.RemoveAt(0);
            return landmark;
        }
        return string.Empty;
    }

    // END: Landmarks

    /**
	 * \brief Spawning grid objects.
	 * \return Coroutine.
	 */
	private IEnumerator spawnGridObjects() {
        // For each big biome, places its preset's grid objects into that biome's own object grid,
        // then up to three respawn tents.
        if (logMessages) {
            Debug.Log("9. Start spawning grid objects at " + Time.realtimeSinceStartup);
        }

        for (int i = 0; i < bigBiomes.Count; i++) {
            // currentObjectGrid is switched to this biome's grid before any of its markers are
            // spawned.
            Core.WorldGrid.currentObjectGrid = bigBiomes[i].grid;
            // getBiomePreset returns null for a type with no preset, and its result is used
            // directly, so every big biome type needs a preset in biomePresets.
            List<GridObject> gObjects = getBiomePreset(bigBiomes[i].type).gObjects;
            for (int j = 0; j < gObjects.Count; j++) {
                GridObject gObj = gObjects[j];
                if (gObj != null && gObj.preset != null) {
                    for (int k = 0; k < gObj.amount; k++) {
                        // Free nodes are fetched again for each copy; when none are left, that
                        // copy is skipped without a message.
                        List<WorldGrid.GNode> freeNodes = bigBiomes[i].grid.getFreeNodesToSpawnGObject(gObj.preset);

                        if (freeNodes.Count > 0) {
                            Vector2 pos = freeNodes[UnityEngine.Random.Range(0, freeNodes.Count)].position;
                            // dist is (size - 1) * 300, which the two explicit cases restate: size
                            // 1 gives 0, size 2 gives 300 and size 3 gives 600.
                            float dist = (gObj.preset.size - 1) * 300;
                            if (gObj.preset.size == 2) {
                                dist = 300f;
                            } else if (gObj.preset.size == 3) {
                                dist = 600f;
                            }

                            // Node positions are 2D, with y standing for world z; the point is
                            // shifted by +dist on x and -dist on z.
                            Vector3 truePos = new Vector3(pos.x + dist, 0, pos.y - dist);

                            // Only presets flagged as location or scene get a marker; other
                            // presets still use a free-node lookup but place nothing.
                            if (gObj.preset.location || gObj.preset.scene) {
                                LocationMarker locationMarker = Core.AddPrefab("LocationMarker", truePos, Quaternion.identity, WorldChunksGO, true).GetComponent<LocationMarker>();
                                locationMarker.locationName = gObj.preset.name;
                                locationMarker.gridObjPreset = gObj.preset;
                                yield return locationMarker.StartCoroutine(locationMarker.spawnLocation(WorldChunksGO, false));
                            }
                        }
                    }
                }
            }

            //Add respawn locations
            for (int j = 0; j < 3; j++) {
                // Three draws per biome, each removing the location it chose, so tents stand at
                // distinct places. An empty list logs an error on each of the three draws, and a
                // null draw places nothing and stays in the list.
                if (bigBiomes[i].possibleRespawnLocations.Count > 0) {
                    PossibleRespawnLocation respawnLocation = bigBiomes[i].possibleRespawnLocations[UnityEngine.Random.Range(0, bigBiomes[i].possibleRespawnLocations.Count)];
                    if (respawnLocation != null) {
                        LocationMarker locationMarker = Core.AddPrefab("LocationMarker", respawnLocation.transform.position, Quaternion.Euler(0, Core.getRandomHalfRotation(), 0), WorldChunksGO, true).GetComponent<LocationMarker>();
                        // Every tent uses this one location name and a random half rotation from
                        // Core.getRandomHalfRotation.
                        locationMarker.locationName = "gridObj_tent_respawn_01";
                        bigBiomes[i].possibleRespawnLocations.Remove(respawnLocation);
                        if (logMessages) {
                            Debug.Log("Spawn respawn location for " + bigBiomes[i].type.ToString() + " at " + Time.realtimeSinceStartup);
                        }
                        yield return locationMarker.StartCoroutine(locationMarker.spawnLocation(WorldChunksGO, false));
                    }
                } else {
                    Debug.LogError("WARNING! No possible respawn locations for biome " + bigBiomes[i].type.ToString());
                }
            }
        }

        // Started as a new coroutine once every biome is done, the same continuation
        // onConnectedRoads uses when grid objects are disabled.
        StartCoroutine(onSpawnedGridObjects());
    }

    /**
	 * \brief Sorts the possible respawn locations into the \ref WorldGenerator::BigBiome "BigBiomes" they lie in.
	 */
    private void initRespawnLocations() {
        // Must run before spawnGridObjects, which draws tents from the per-biome lists filled
        // here. Locations whose position has no biome are dropped when the buffer is cleared, and
        // getOrAddBigBiome can create a big biome for a type first seen here.
        if (possibleRespawnLocations.Count == 0) {
            Debug.LogError("WARNING! No possible respawn locations");
        }
        for (int i = 0; i < possibleRespawnLocations.Count; i++) {
            if (possibleRespawnLocations[i] != null) {
                PossibleRespawnLocation respawnLocation = possibleRespawnLocations[i];
                Biome biome = Biome.getBiomeAtPos(respawnLocation.transform.position);
                if (biome != null) {
                    WorldGenerator.BigBiome bigBiome = getOrAddBigBiome(biome.type);
                    if (bigBiome != null) {
                        bigBiome.possibleRespawnLocations.Add(respawnLocation);
                    }
                }
            }
        }
        possibleRespawnLocations.Clear();
    }

    /**
	 * \brief Executed when all chunks have been populated.
	 * \return Coroutine.
	 */
    private IEnumerator onLoadedAllChunks() {
        if (logMessages) {
            Debug.Log("6. On loaded all chunks " + Time.realtimeSinceStartup);
        }
        // Respawn locations are sorted into big biomes before roads are connected, so the lists
        // are ready when grid objects are spawned afterwards.
        initRespawnLocations();
        yield return StartCoroutine(connectRoads());
    }

    /**
	 * \brief Places the player at the spawn point of the player base.
	 */
    private void spawnPlayer() {
        Vector3 spawnPos = Vector3.zero;
        // Skipped during a first-play tutorial. Otherwise the player is moved on x and z to the
        // player base's spawn point, keeping its own height, and flagged as ending sleep. This
        // needs a base whose spawn is active in the hierarchy and is skipped in predefined-chunk
        // tests; the experience machine is linked whenever a base exists, even when the move is
        // skipped.
        if (!(Core.Player.firstPlay && !Core.skipTutorial)) {
            PlayerSpawn spawn = null;
            if (playerBase != null) {
                spawn = playerBase.GetComponent<Location>().playerSpawn.GetComponent<PlayerSpawn>();
                Core.Player.setExperienceMachine(playerBase.GetComponentInChildren<ExperienceMachine>());
            }
            if (spawn != null && spawn.gameObject.activeInHierarchy && !testingPredefinedChunk) {
                spawnPos = spawn.transform.position;
                Core.Player.endingSleep = true;
                Core.Player.performingAction = true;
                Core.Player._transform.position = new Vector3(spawnPos.x, Core.Player._transform.position.y, spawnPos.z);
            }
        }
    }

    /**
	 * \brief Executed when all roads are connected.
	 */
    public void onConnectedRoads() {
        // Removes the road planning tools: every object tagged RoadConnector loses its Seeker, and
        // the temporary road graph is removed before grid objects are spawned and the final graphs
        // are built.
        GameObject[] roadConnectors = GameObject.FindGameObjectsWithTag("RoadConnector");
        for (int i = 0; i < roadConnectors.Length; i++) {
            Destroy(roadConnectors[i].GetComponent<Seeker>());
        }
        Core.Pathfinding.astarData.RemoveGraph(roadGraph);

        if (logMessages) {
            Debug.Log("8. Connected roads at " + Time.realtimeSinceStartup);
        }

        if (!dontSpawnGridObjects) {
            StartCoroutine(spawnGridObjects());
        } else {
            StartCoroutine(onSpawnedGridObjects());
        }
    }

	/**
	 * \brief On spawned grid objects.
	 * \return Coroutine.
	 */
	private IEnumerator onSpawnedGridObjects() {
        // Last stage of generation, split over frames by single-frame yields. Locations come
        // first, so spawnPlayer can find an active spawn; then queued objects, misc and pooled
        // objects, pathfinding, and finally characters, must-spawn items and random objects. The
        // player object is switched on only at the very end, with finished set just before
        // onFinished.
        if (logMessages) {
            Debug.Log("10. Finish spawning grid objects at " + Time.realtimeSinceStartup);
        }

        Core.Controller.unloadTextures();

        if (logMessages) {
            Debug.Log("11. Activate locations at " + Time.realtimeSinceStartup);
        }
        activateAllLocations();

        spawnPlayer();
		
		// BEGIN: MISC

		int iter = 0;
		// Objects are reactivated and registered in order, then the queue is cleared so a later
		// pass does not touch them again.
		while (iter < objectsToReactivate.Count) {
			GameObject obj = objectsToReactivate[iter];
			if (obj != null) {
				obj.SetActive(true);
				Core.addToSaveable(obj, false, false);
			}
			iter++;
		}
		objectsToReactivate.Clear();

        yield return 0; // Breath...

        if (logMessages) {
            Debug.Log("12. Spawn misc, pool spawner at " + Time.realtimeSinceStartup);
        }

        spawnMiscObjects();
        Core.objectPoolSpawnerController.spawn();

        yield return 0; // Breath...

        if (!dontScanPathfinding)
            scanPaths();

        yield return 0; // Breath...

		// END: MISC

		if (logMessages) {
            Debug.Log("14. Spawn chars, random objs " + Time.realtimeSinceStartup);
        }

        spawnFreeRoamingCharacters();

        // Must-spawn items are placed after all locations are active, and before random objects
        // and random object spawners run.
        distributeMustSpawnItems();
        spawnRandomObjects();

        initRandomObjectSpawners();

		Core.Player.gameObject.SetActive(true);

		finished = true;
		onFinished();
    }

    private void initRandomObjectSpawners() {
        // Asks each registered spawner to spawn its object once; null entries are skipped and the
        // list is kept.
        for (int i = 0; i < randomObjectSpawners.Count; i++) {
            if (randomObjectSpawners[i] != null) {
                randomObjectSpawners[i].spawnObject();
            }
        }
    }

    private void distributeMustSpawnItems() {
        // For each active difficulty preset, expands its permitted items into a flat list with one
        // entry per required copy; a permitted item with mustSpawnAmount 2 appears twice.
        for (int i = 0; i < difficultyPresets.Count; i++) {
            DifficultyPreset dp = difficultyPresets[i];
            if (dp.active) {
                List<InvItem> itemTypes = new List<InvItem>();

                for (int j = 0; j < dp.permittedItems.Count; j++) {
                    PermittedItem pi = dp.permittedItems[j];
                    for (int a = 0; a < pi.mustSpawnAmount; a++) {
                        itemTypes.Add(pi.type);
                    }
                }

                // Candidate locations are those whose difficulty equals the preset's.
                List<Location> locs = new List<Location>();
                for (int j = 0; j < locations.Count; j++) {
                    if (locations[j].difficulty == dp.difficulty) {
                        locs.Add(locations[j]);
                    }
                }

                for (int j = 0; j < itemTypes.Count; j++) {
                    List<Inventory> containers = new List<Inventory>();
                    InvItem t = itemTypes[j];
                    // A container is gathered for each enabled random inventory in these locations
                    // whose preset allows several items and lists an item of this type, once per
                    // matching allowed entry.
                    for (int k = 0; k < locs.Count; k++) {
                        Location l = locs[k];
                        for (int l2 = 0; l2 < l.containersToRandomize.Count; l2++) {
                            InventoryRandom ir = l.containersToRandomize[l2];
                            if (ir != null && !ir.disabled) {
                                for (int m = 0; m < ir.presets.Count; m++) {
                                    InventoryRandomPreset ip = ir.presets[m];
                                    if (ip != null && !ip.spawnOnlyOneItem) {
                                        for (int n = 0; n < ip.allowedItems.Count; n++) {
                                            InvItem ii = ip.allowedItems[n];
                                            if (ii != null && ii.type == t.type) {
                                                containers.Add(ir.GetComponent<Inventory>());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Each entry places one item: mustSpawnAmount items of a type per active
                    // difficulty preset. Its chance of being picked is weighted by how many
                    // containers can hold it.
                    Inventory _container = getMustSpawnItemContainer(containers);
                    if (_container != null) {
                        // One copy goes into the container's next free slot;
                        // getMustSpawnItemContainer has already checked that some empty slot
                        // exists.
                        _container.getNextFreeSlot().createItem(itemTypes[j].type, 1, 1, InvItem.ModifierQuality.none, false);
                        mustSpawnItemsContainers.Add(_container);
                    }
                }
            }
        }
    }

    private Inventory getMustSpawnItemContainer(List<Inventory> containers) {
        // Picks a random candidate. If it has no empty slot, it is removed from the given list and
        // the search repeats, so the caller's list shrinks and every copy of a full container is
        // eventually tried and dropped. Returns null once the list is empty, and the recursion can
        // go as deep as the list is long.
        if (containers.Count > 0) {
            Inventory _container = containers[UnityEngine.Random.Range(0, containers.Count)];
            if (_container.getRandomEmptySlot() != null) {
                return _container;
            } else {
                containers.Remove(_container);
                return getMustSpawnItemContainer(containers);
            }
        }
        return null;
    }

    private void initParallaxes() {
        // Calls init once per queued parallax, skipping destroyed entries, then clears the queue
        // so nothing is initialised twice.
        for (int i = 0; i < parallaxesToInit.Count; i++) {
            if (parallaxesToInit[i] != null) {
                parallaxesToInit[i].init();
            }
        }
        parallaxesToInit.Clear();
    }

    private void initSpriteRandomizers() {
        // Same pattern for sprite randomizers: one init per live entry, then the queue is cleared.
        for (int i = 0; i < spriteRandomizersToInit.Count; i++) {
            if (spriteRandomizersToInit[i] != null) {
                spriteRandomizersToInit[i].init();
            }
        }
        spriteRandomizersToInit.Clear();
    }

	/**
	 * \brief Executed when world generation is finished.
	 */
	private void onFinished() {
        // Shared end point of generation and of the load path.
        if (logMessages) {
            Debug.Log("15. Finished world gen at " + Time.realtimeSinceStartup);
        }

        Core.Controller.unloadTextures();

        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Each location first adds its objects to the grid and is then left.
        for (int i = 0; i < locations.Count; i++) {
            locations[i].addObjectsToGrid();
            locations[i].leave(true);
        }

        // On a new world after the first play, outside locations are left too; during the tutorial
        // and on load they stay as they are.
        if (!Core.loadingGame && !Core.Player.firstPlay) {
            Core.outsideLocations.leaveAllLocations();
        }

        if (Core.Map.seeAllElements && Core.debugKeys && Core.debugMode) {
            Core.Map.showAllElements();
        }

        // Only a brand-new world switches to the World grid and registers the objects placed at
        // start.
        if (!Core.loadedGame && !Core.loadingGame) {
            Core.WorldGrid.setGrid("World");
            Core.WorldGrid.registerOnStartObjects();
        }

        // A new random world is saved right away, except on the load path and in predefined-chunk
        // tests.
        if (!Core.loadingGame && Core.randomGeneration && !testingPredefinedChunk) {
            Core.saveManager.Save(true,false,false);
        }

        initParallaxes();

        Core.Controller.initialize();

        Core.events.initialize();

        Core.Player.isActive = true;

        Core.UI.cursor.gameObject.SetActive(true);
        UnityEngine.Cursor.visible = false;

        if (stopwatch != null) {
            stopwatch.Stop();
            Debug.Log("WorldGen Time: " + stopwatch.ElapsedMilliseconds);
        }

        // The loading screen is taken down after 2.1 seconds, or after 0.1 seconds in
        // predefined-chunk tests.
        float loadDelay = 2.1f;
        if (testingPredefinedChunk) {
            loadDelay = 0.1f;
        }
        Core.Controller.Invoke(tweenLoading, loadDelay);
    }

	/**
	 * \brief Tween away the loading screen.
	 */
	private void tweenLoading() {

		if (logMessages) {
			Debug.Log("16. Prepare player at " + Time.realtimeSinceStartup);
		}

		// Inputs are blocked here. activatePlayer only proceeds while they are blocked and clears
		// the block itself, so its body runs once per call of this method.
		Core.forbidInputs = true;

        // First play: hides the dream location, plays a music cue over a black screen and starts
        // the intro video. Otherwise the player is activated directly.
        if (Core.Player.firstPlay) {
            Core.outsideLocations.spawnedLocations["dream_tutorial_00"].gameObject.SetActive(false);
            playingIntro = true;
            AudioController.Play("DW4_1");
            Core.UI.blackScreen.SetActive(true);
            Core.UI.blackScreen.GetComponent<tk2dSprite>().color = new Color(0, 0, 0);
            Core.Controller.Invoke(playIntroVideo, 0.1f);
        } else {
            activatePlayer();
        }

        // Every location is added to the world grid. Then either the area around the player is
        // refreshed, when view culling is on, or all nodes are entered at once.
        for (int i = 0; i < locations.Count; i++) {
            locations[i].addToWorldGrid();
        }

        if (Core.useViewCulling) {
            Core.WorldGrid.refreshPosition(Core.Player._transform.position, true, true);
        } else {
            Core.WorldGrid.enterAllNodes();
        }

        // One second later the loading screen fades to transparent over 3 seconds, and it is
        // disabled 3.1 seconds after the fade starts.
        Core.Controller.Invoke(() => {
            Core.tweenColorInChildren(Core.UI.loadingScreen.gameObject, new Color(1, 1, 1, 0), 3f);
            Core.Controller.Invoke(() => {
                Core.UI.loadingScreen.gameObject.SetActive(false);
            }, 3.1f);
        }, 1);
    }

    /**
	 * \brief Fades in and plays the intro video in the player's language.
	 */
    private void playIntroVideo() {
        // The video asset name ends with the language code from PlayerPrefs. If no asset loads,
        // the overlay still fades in, with no texture, and nothing plays.
        MovieTexture introVideo = Resources.Load("Video/intro_cz1_" + PlayerPrefs.GetString("LanguageCode"), typeof(MovieTexture)) as MovieTexture;
        Core.UI.videoOverlay.GetComponent<Renderer>().material.mainTexture = introVideo;
        Core.UI.videoOverlay.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
        Core.UI.videoOverlay.GetComponent<Renderer>().material.DOFade(1f, 2f).SetUpdate(true);
        Core.UI.videoOverlay.gameObject.SetActive(true);
        Core.hideGameCursor();
        if (introVideo != null) {
            introVideo.Play();
        }
        // The first check comes 52.5 seconds later; checkIfFinishedIntro then repeats every 0.1
        // seconds until the video is no longer playing.
        Core.Controller.Invoke(checkIfFinishedIntro, 52.5f);
    }

    private void checkIfFinishedIntro() {
        // Stops polling once playingIntro is false, which the delayed step in activatePlayer sets.
        if (!playingIntro) {
            return;
        }
        // An overlay texture that is not a MovieTexture, for example when the intro video failed
        // to load, counts as finished.
        if (Core.UI.videoOverlay != null && Core.UI.videoOverlay.GetComponent<Renderer>().material != null && !(Core.UI.videoOverlay.GetComponent<Renderer>().material.mainTexture is MovieTexture video && video.isPlaying)) {
            activatePlayer();
        } else {
            Core.Controller.Invoke(checkIfFinishedIntro, 0.1f);
        }
    }
    
    public void activatePlayer() {

        if (logMessages) {
            Debug.Log("17. Activate player at " + Time.realtimeSinceStartup);
        }

        // After the first call has cleared Core.forbidInputs, repeated calls, such as those from
        // checkIfFinishedIntro, return at once.
        if (!Core.forbidInputs) {
            return;
        }

        Core.showGameCursor();

        Core.Map.initialize();

        Core.forbidInputs = false;
        if (!testingPredefinedChunk) {
            Core.Player.performingAction = true;
            Core.Player.endingSleep = true;
        }
        // A 0.5-second delay is used only when the chunk holder exists but is inactive in the
        // hierarchy; on the load path the holder is null and play starts at once.
        float delay = 0f;
        if (WorldChunksGO != null && !WorldChunksGO.activeInHierarchy) {
            delay = 0.5f;
        }
        Core.Controller.Invoke(() =>
        {
            if (logMessages) {
                Debug.Log("18. Start play at " + Time.realtimeSinceStartup);
            }

            // Restores the time scale that was frozen in Start.
            Time.timeScale = 1;
            Core.Controller.fadeNonPlayerAudio(false, 2f);
            Core.CamMain.gameObject.SetActive(true);
            
            playingIntro = false;

            // First play: switches to the dream grid around the player, sets the view, and stops
            // the intro music with a fade. A light top overlay then fades to transparent over 2
            // seconds after a 0.5-second delay, and five seconds later modifyFOVDot is called with
            // 85 over 5 seconds.
            if (Core.Player.firstPlay) {
                Core.outsideLocations.spawnedLocations["dream_tutorial_00"].gameObject.SetActive(true);
                Core.WorldGrid.setGrid("dream_tutorial_00");
                Core.WorldGrid.refreshPosition(Core.Player.transform.position, true, true);

                Core.Player.modifyFOVDot(200, 0f);
                Core.Player._transform.rotation = Quaternion.Euler(90, 180, 0);
                AudioController.Stop("DW4_1", 8);
                tk2dSprite blackScreenTopSprite = Core.UI.blackScreenTop.GetComponent<tk2dSprite>();
                blackScreenTopSprite.color = new Color(0.9f, 0.9f, 0.9f, 1);

                Core.UI.blackScreenTop.SetActive(true);
                Core.UI.blackScreen.SetActive(false);
                Core.UI.videoOverlay.gameObject.SetActive(false);
                
                DOTween.ToAlpha(()=> blackScreenTopSprite.color, x=> blackScreenTopSprite.color = x, 0f, 2f).SetDelay(0.5f).SetUpdate(true);

                Core.Controller.Invoke(() => {
                    Core.Player.modifyFOVDot(85, 5f);
                }, 5f, true);
            }
        }, delay);
    }

    public void spawnFreeRoamingCharacters() {
        // Delegates to each chunk in worldChunks order, border fillers included.
        for (int i = 0; i < worldChunks.Count; i++) {
            worldChunks[i].spawnFreeRoamingCharacters();
        }
    }

	public void onFinishedSpawningLocations() {

    }

    public void spawnNightObjects() {
        // Night objects and random objects are spawned and removed per chunk, skipping null
        // chunks.
        for (int i = 0; i < worldChunks.Count; i++) {
            if (worldChunks[i] != null) {
                worldChunks[i].spawnNightObjects();
            }
        }
    }

    public void despawnNightObjects() {
        for (int i = 0; i < worldChunks.Count; i++) {
            if (worldChunks[i] != null) {
                worldChunks[i].despawnNightObjects();
            }
        }
    }

    public void spawnRandomObjects() {
        for (int i = 0; i < worldChunks.Count; i++) {
            if (worldChunks[i] != null) {
                worldChunks[i].spawnRandomObjects();
            }
        }
    }
    public void despawnRandomObjects() {
        for (int i = 0; i < worldChunks.Count; i++) {
            if (worldChunks[i] != null) {
                worldChunks[i].despawnRandomObjects();
            }
        }
    }

    public string[] getLocationDirectionTexts(Vector3 sourcePos, Location _location) {
        // Maps the bearing from sourcePos to the location onto eight sectors of 45 degrees.
        // Atan2(x, z) measures from +z towards +x, so an offset of (1, 0, 1) gives 45 degrees,
        // northEast, and (0, 0, -1) gives 180, south. The returned array has three slots: index 0
        // is left null, index 1 holds the direction text and index 2 names where the player is.
        DirectionDescription direction = DirectionDescription.north;
        Vector3 fromPos = _location.transform.position - sourcePos;
        float angle = Mathf.Atan2(fromPos.x, fromPos.z) * Mathf.Rad2Deg;
        // North covers -22.5 up to but not including 22.5, 0 included.
        if (angle >= -22.5f && angle <= 0 || angle < 22.5f && angle > 0) {
            direction = DirectionDescription.north;
        } else if (angle >= 22.5f && angle < 67.5f) {
            direction = DirectionDescription.northEast;
        } else if (angle >= 67.5f && angle < 112.5f) {
            direction = DirectionDescription.east;
        } else if (angle >= 112.5f && angle < 157.5f) {
            direction = DirectionDescription.southEast;
        } else if (angle >= 157.5f && angle <= 180 || angle > -180 && angle < -157.5f) {
            direction = DirectionDescription.south;
        } else if (angle >= -157.5f && angle < -112.5f) {
            direction = DirectionDescription.southWest;
        } else if (angle >= -112.5f && angle < -67.5f) {
            direction = DirectionDescription.west;
        } else if (angle >= -67.5f && angle < -22.5f) {
            direction = DirectionDescription.northWest;
        }
        string[] texts = new string[3];
        texts[1] = Language.Get(direction.ToString() + "_od", "UI");
        if (Core.Player.whereAmI.location != null) {
            string locName = Core.Player.whereAmI.location.name;
            // The player's current location name loses its last five characters, and _od is
            // appended to form the lookup key; outside any location the text for Here is used.
            texts[2] = Language.Get(locName.Substring(0, locName.Length - 5) + "_od", "UI");
        } else {
            texts[2] = Language.Get("Here", "UI");
        }
        return texts;
    }

    public void setLocationNames() {
    }
}
