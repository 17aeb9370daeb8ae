/*
 * Builds and manages the world's partition grids for two jobs: view culling of registered
 * GameObjects, and tracking which placement cells are occupied or blocked. Each Grid holds coarse
 * Nodes, which own Cullable wrappers that are shown or hidden as the player moves, and finer
 * GNodes, which hold empty and blocking flags for spawning. Registration and culling always act on
 * currentGrid, and GNode lookups act on currentObjectGrid, so callers must switch these with
 * setGrid or by assignment before registering or querying. A coroutine started in Start polls the
 * player position about twice a second and enters nodes near it while leaving the rest. Saving
 * writes one Grid.SaveState per world chunk, outside location and world grid. Loading is split
 * into loadValues, which rebuilds grids and nodes, and a later loadCullables pass, which resolves
 * saved IDs back into components.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System;
using Pathfinding;

public class WorldGrid : MonoBehaviour 
{
    /// <summary>
    /// Grid that registration, node lookup and culling refreshes act on; setGrid,
    /// Grid.registerCullables and SaveState loading all reassign it as a side effect.
    /// </summary>
    public Grid currentGrid;
    /// <summary>
    /// Grid searched by getGNode when searchAllGrids is false, which includes the neighbour checks
    /// in canSpawnGObject; it must be set before those calls.
    /// </summary>
    public Grid currentObjectGrid;

    public bool drawObjectGrid;
    public bool drawCullingGrid;

    public GridObjectsDatabase gridObjectsDatabase;
    /// <summary>
    /// GameObjects that registerGOs registers into currentGrid as normal cullables.
    /// </summary>
    public List<GameObject> spawnedGOs = new List<GameObject>();

    /// <summary>
    /// Cell spacing used for every position match in this class: a point belongs to a node when it
    /// lies within distance / 2 on both axes. Awake overwrites it from the world generator's chunk
    /// size.
    /// </summary>
    public int distance = 600;
    public int nodesPerChunk = 10;
    public int chunkSize = 6000;
    /// <summary>
    /// Queued objects that registerOnStartObjects registers once and then clears.
    /// </summary>
    public List<CullableObject> objsToRegisterOnStart = new List<CullableObject>();

    /// <summary>
    /// Every known grid; lookups by name scan it linearly and take the first match.
    /// </summary>
    public List<Grid> grids = new List<Grid>();

    /// <summary>
    /// Save data for every grid. Grid states are stored in the order world chunks, outside
    /// locations, world grids, and they are replayed in that order on load.
    /// </summary>
    public class SaveState
    {
        public SaveState() { }

        public List<Grid.SaveState> gridStates = new List<Grid.SaveState>();

        /// <summary>
        /// World chunks contribute only position and collider size, so on load each one regenerates
        /// its culling nodes inside the shared "World" grid.
        /// </summary>
        public SaveState(WorldGenerator worldGenerator)
        {
            for (var i = 0; i < worldGenerator.worldChunks.Count; i++)
            {
                gridStates.Add(new Grid.SaveState(worldGenerator.worldChunks[i]));
            }

            // Each spawned outside location is saved from the grid registered under its key;
            // getGrid returns null if no grid has that name.
            for(var i = 0; i < Core.outsideLocations.spawnedLocations.Count; i++)
            {
                gridStates.Add(new Grid.SaveState(Core.WorldGrid.getGrid(Core.outsideLocations.spawnedLocations.ElementAt(i).Key)));
            }

            // World-type grids are saved with their name, cullable IDs and GNode states but with
            // zero size, so reloading them creates no culling nodes (xSize 0 gives 0 nodes).
            for (int i = 0; i < Core.WorldGrid.grids.Count; i++ )
            {
                if(Core.WorldGrid.grids[i].type == Grid.Type.world)
                {
                    gridStates.Add(new Grid.SaveState(Core.WorldGrid.grids[i]));
                }
            }
        }

        /// <summary>
        /// First load pass. A fresh "World" grid is created and added before any state loads,
        /// because world chunk states look it up by name to append their nodes.
        /// </summary>
        public void loadValues()
        {
            // This replaces currentGrid but does not clear grids; loading into a WorldGrid that
            // already holds grids leaves the old ones in the list ahead of the new one, and name
            // lookups take the first match.
            Core.WorldGrid.currentGrid = new WorldGrid.Grid("World", WorldGrid.Grid.Type.world);
            Core.WorldGrid.grids.Add(Core.WorldGrid.currentGrid);

            for (var i = 0; i < gridStates.Count; i++)
            {
                gridStates[i].loadValues();
            }
        }

        /// <summary>
        /// Second load pass, run after the saved objects exist, so that cullable IDs can be
        /// resolved to components.
        /// </summary>
        public void loadCullables()
        {
            for (var i = 0; i < gridStates.Count; i++)
            {
                gridStates[i].loadCullables();
            }
        }
    }

    /// <summary>
    /// A named region holding culling Nodes, placement GNodes and the CullableObjects registered to
    /// it. Type world grids are shared by name, while outsideLocation grids are created through
    /// OutsideLocations when loaded.
    /// </summary>
    [Serializable]
    public class Grid
    {
        public enum Type
        {
            world,
            outsideLocation = 100
        }
        public Type type;
        public string name;
        public Vector3 position;

        /// <summary>
        /// Culling cells, filled by createNodesAt or addNode and scanned by getNode, registerToNode
        /// and refreshPosition.
        /// </summary>
        public List<Node> nodes = new List<Node>();
        /// <summary>
        /// Placement cells, filled by createGNodesAt or loadObjectGrid and queried through getGNode
        /// and the free-node searches.
        /// </summary>
        public List<GNode> gNodes = new List<GNode>();
        /// <summary>
        /// Components registered while this grid was current; saved as IDs and restored by
        /// SaveState.loadCullables.
        /// </summary>
        public List<CullableObject> cullables = new List<CullableObject>();

        public Grid() { }

        public Grid(string Name, Type Type)
        {
            name = Name;
            type = Type;
        }

        public Grid(string Name, Type Type, Vector3 Position)
        {
            name = Name;
            type = Type;
            position = Position;
        }

        public void addNode(Node node)
        {
            nodes.Add(node);
        }

        /// <summary>
        /// Forces every node to leave, whatever its entered flag, so each cullable's hide runs.
        /// </summary>
        public void leave()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].leave(true);
            }
        }

        /// <summary>
        /// Appends a row-major lattice of nodes centred on pos, using a literal spacing of 600
        /// rather than the distance field. Example: pos (0,0,0), xSize 1800, ySize 1200 gives a
        /// corner offset of (-600, -300), 3 by 2 nodes, with x at -600, 0, 600 and y at -300, 300,
        /// which are the centres of 600-wide cells. Sizes under 600 on either axis produce no nodes
        /// because the count is truncated.
        /// </summary>
        public void createNodesAt(Vector3 pos, float xSize, float ySize)
        {
            int xCount = 0;
            int yCount = 0;

            int distance = 600;

            // Half a cell is added back so that each node sits at a cell centre rather than on the
            // grid's edge.
            Vector3 minusToLeftCorner = new Vector3(-xSize / 2 + (distance/2), 0, -ySize / 2 + (distance / 2));
            Vector3 globalPos = pos + minusToLeftCorner;


            int xNodes = (int) (xSize / distance);
            int yNodes = (int) (ySize / distance);

            // xCount wraps at xNodes and yCount then advances, so one loop walks the grid row by
            // row.
            for (int i = 0; i < xNodes * yNodes; i++)
            {
                Node node = new Node(new Vector2(xCount * distance + globalPos.x, yCount * distance + globalPos.z));

                xCount++;
                if (xCount == xNodes)
                {
                    xCount = 0;
                    yCount++;
                }

                nodes.Add(node);
            }
        }
        
        /// <summary>
        /// Same lattice as createNodesAt, but it builds placement GNodes into gNodes.
        /// </summary>
        public void createGNodesAt(Vector3 pos, float xSize, float ySize)
        {
            int xCount = 0;
            int yCount = 0;

            int distance = 600;

            Vector3 minusToLeftCorner = new Vector3(-xSize / 2 + (distance/2), 0, -ySize / 2 + (distance / 2));
            Vector3 globalPos = pos + minusToLeftCorner;


            int xNodes = (int) (xSize / distance);
            int yNodes = (int) (ySize / distance);

            for (int i = 0; i < xNodes * yNodes; i++)
            {
                GNode node = new GNode(new Vector2(xCount * distance + globalPos.x, yCount * distance + globalPos.z));

                xCount++;
                if (xCount == xNodes)
                {
                    xCount = 0;
                    yCount++;
                }

                gNodes.Add(node);
            }
        }

        /// <summary>
        /// Empty or null names stand for the default "World" grid, matching the name
        /// SaveState.loadValues gives unnamed states.
        /// </summary>
        public string getTrueName()
        {
            if (string.IsNullOrEmpty(name))
            {
                return "World";
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Makes this grid current first, then calls registerMe on each non-null cullable;
        /// currentGrid stays on this grid afterwards.
        /// </summary>
        public void registerCullables()
        {
            Core.WorldGrid.setGrid(getTrueName());

            for (var i = 0; i < cullables.Count; i++)
            {
                if (cullables[i] != null)
                {
                    cullables[i].registerMe();
                }
            }
        }

        /// <summary>
        /// Returns, in list order, every GNode whose canSpawnGObject accepts the preset; the list
        /// is empty if none fit.
        /// </summary>
        public List<GNode> getFreeNodesToSpawnGObject(GridObjectPreset gObjectPreset)
        {
            List<GNode> freeNodes = new List<GNode>();

            for (var i = 0; i < gNodes.Count; i++)
            {
                GNode gNode = gNodes[i];

                if (gNode.canSpawnGObject(gObjectPreset))
                {
                    freeNodes.Add(gNode);
                }
            }

            return freeNodes;
        }

        /// <summary>
        /// Only the blocksCharacters flag is checked here, so occupied cells that do not block
        /// characters still qualify.
        /// </summary>
        public List<GNode> getFreeNodesToSpawnCharacter()
        {
            List<GNode> freeNodes = new List<GNode>();

            for (var i = 0; i < gNodes.Count; i++)
            {
                GNode gNode = gNodes[i];

                if (!gNode.blocksCharacters)
                {
                    freeNodes.Add(gNode);
                }
            }

            return freeNodes;
        }

        /// <summary>
        /// Serializable snapshot of one grid. Sizes are filled only by the WorldChunk constructor,
        /// while cullable IDs and GNode states are filled only by the Grid constructor.
        /// </summary>
        public class SaveState
        {
            public Vector3 position;

            public float xSize;
            public float ySize;

            public string name;
            public Grid.Type type;
            public List<WorldGrid.GNode.SaveState> gNodesStates = new List<GNode.SaveState>();
            /// <summary>
            /// IDs produced by Helpers.getIDsFrom, resolved back to components by loadCullables.
            /// </summary>
            public List<int> cullables = new List<int>();

            public SaveState() { }

            /// <summary>
            /// Name and type keep their defaults (null and world), so loadValues treats this state
            /// as part of the "World" grid and builds nodes over the chunk's collider footprint.
            /// </summary>
            public SaveState(WorldChunk chunk)
            {
                position = chunk.transform.position;
                var collider = chunk.GetComponent<BoxCollider>();
                xSize = collider.size.x;
                ySize = collider.size.z;
            }

            /// <summary>
            /// Null entries in gNodes are skipped, so the saved list can be shorter than the live
            /// one.
            /// </summary>
            public SaveState(Grid grid)
            {
                name = grid.name;
                type = grid.type;
                position = grid.position;

                cullables = Helpers.getIDsFrom<CullableObject>(grid.cullables);

                for (var i = 0; i < grid.gNodes.Count; i++)
                {
                    GNode gNode = grid.gNodes[i];

                    if (gNode != null)
                    {
                        gNodesStates.Add(new GNode.SaveState(gNode));
                    }
                }
            }

            /// <summary>
            /// For world types this relies on a grid with the resolved name already being in grids;
            /// if getGrid returns null, the following assignments throw.
            /// </summary>
            public void loadValues()
            {
                Grid grid = null;
                if (type == Type.outsideLocation)
                {
                    // The grid comes from OutsideLocations.createGrid, and its name, position and
                    // type are then set again from the saved values.
                    grid = OutsideLocations.createGrid(name, position);
                    grid.name = name;
                    grid.position = position;
                    grid.type = type;
                }
                else
                {
                    // The state's own name is rewritten here, so the later loadCullables pass
                    // looks up "World" instead of an empty name.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "World";
                    }

                    Core.WorldGrid.setGrid(name);
                    grid = Core.WorldGrid.getGrid(name);
                    grid.name = name;
                    grid.type = Grid.Type.world;

                    // Nodes are appended, so several chunk states build up one combined node list
                    // in the World grid.
                    grid.createNodesAt(position, xSize, ySize);
                }
            }

            /// <summary>
            /// Skipped when no grid has this name. Otherwise the grid becomes current, which is a
            /// lasting side effect, and its cullable list is replaced.
            /// </summary>
            public void loadCullables()
            {
                if (Core.WorldGrid.getGrid(name) != null)
                {
                    Core.WorldGrid.setGrid(name);

                    // An empty saved list leaves the grid's existing cullables untouched rather
                    // than clearing them.
                    if (cullables.Count > 0)
                    {
                        Core.WorldGrid.currentGrid.cullables = Helpers.getComponentsFromIDs<CullableObject>(cullables);
                    }
                }
            }

            /// <summary>
            /// Copies the saved identity onto a grid the caller supplies and appends one GNode per
            /// non-null saved state; loadValues does not restore GNodes.
            /// </summary>
            public void loadObjectGrid(Grid grid)
            {
                grid.name = name;
                grid.type = type;
                grid.position = position;

                for (var i = 0; i < gNodesStates.Count; i++)
                {
                    GNode.SaveState gNodeState = gNodesStates[i];

                    if (gNodeState != null)
                    {
                        grid.gNodes.Add(new GNode(gNodeState));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wraps one GameObject and chooses how it is shown and hidden by type: normal toggles active,
    /// moveable involves Character and CullableObject, and large may enter or leave a Location.
    /// </summary>
    [Serializable]
    public class Cullable
    {
        public enum Type
        {
            normal,
            moveable = 200,
            large = 300,
        }
        public Type type;
        public GameObject GO;
        public bool isLocation;
        public bool isMapElement = false;

        public Cullable(GameObject _GO, Type Type = Type.normal)
        {
            GO = _GO;
            type = Type;
        }

        /// <summary>
        /// Does nothing when GO is null. For a large location it calls Location.enter(false)
        /// instead of activating the object.
        /// </summary>
        public void show()
        {
            if (GO != null)
            {
                switch(type)
                {
                    case Type.normal:
                        {
                            // Map elements are also passed to Core.Map.showElement, and only for
                            // the normal type.
                            if (isMapElement)
                            {
                                MapElement element = GO.GetComponent<MapElement>();
                                if(element != null)
                                {
                                    Core.Map.showElement(element);
                                }
                            }
                            GO.SetActive(true);
                            break;
                        }
                    case Type.moveable:
                        {
                            GO.SetActive(true);
                            // Character components are re-enabled after activation, so moveable
                            // characters come back fully working.
                            var character = GO.GetComponent<Character>();
                            if (character != null)
                            {
                                character.enableComponents(true);
                            }
                                
                            break;
                        }
                    case Type.large:
                        {
                            if (isLocation)
                            {
                                GO.GetComponent<Location>().enter(false);
                            }
                            else
                            {
                                GO.SetActive(true);
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Does nothing when GO is null. Without force, large cullables are hidden only when their
        /// CullableObject's canLeave allows it.
        /// </summary>
        public void hide(bool force = false)
        {
            if (GO != null)
            {
                switch (type)
                {
                    case Type.normal:
                        GO.SetActive(false);
                        break;
                    case Type.moveable:
                            // Moveable objects are not deactivated here; hiding is left to
                            // CullableObject.tryToHideMoveable.
                            GO.GetComponent<CullableObject>().tryToHideMoveable();
                        break;
                    case Type.large:
                        {
                            if (force || GO.GetComponent<CullableObject>().canLeave())
                            {
                                if (isLocation)
                                {
                                    GO.GetComponent<Location>().leave(false);
                                }
                                else
                                {
                                    GO.SetActive(false);
                                }
                            }
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// A culling cell centred on position. It shows or hides its cullables as a group, and the
    /// entered flag keeps repeated enter or leave calls from doing the work twice.
    /// </summary>
    [Serializable]
    public class Node
    {
        public Vector2 position;
        public GameObject GO;
        /// <summary>
        /// True after enter and false after leave; unforced calls that would not change it do
        /// nothing.
        /// </summary>
        public bool entered = false;
        public List<Cullable> cullables = new List<Cullable>();

        public Node(Vector2 Position)
        {
            position = Position;
        }

        public void init()
        {

        }

        /// <summary>
        /// Calls show on each non-null cullable. With force it runs even when already entered.
        /// </summary>
        public void enter(bool force = false)
        {
            if (!entered || force == true)
            {
                entered = true;
                for (int i = 0; i < cullables.Count; i++)
                {
                    if (cullables[i] != null)
                        cullables[i].show();
                }
            }
        }

        /// <summary>
        /// Calls hide without force, so large cullables still depend on canLeave even when the
        /// leave itself is forced.
        /// </summary>
        public void leave(bool force = false)
        {
            if (entered || force == true)
            {
                entered = false;
                for (int i = 0; i < cullables.Count; i++)
                {
                    if (cullables[i] != null)
                        cullables[i].hide();
                }
            }
        }

        public void removeCullable(GameObject GO)
        {
            // Walking backwards lets RemoveAt drop every matching entry without skipping the
            // element that moves into the freed index.
            for (var i = cullables.Count - 1; i >= 0; i--)
            {
                if (cullables[i] != null && cullables[i].GO != null && cullables[i].GO == GO)
                    cullables.RemoveAt(i);
            }
        }

        /// <summary>
        /// Matches by reference and removes every occurrence of that instance.
        /// </summary>
        public void removeCullable(Cullable cullable)
        {
            for (var i = cullables.Count - 1; i >= 0; i--)
            {
                if (cullables[i] != null && cullables[i] == cullable)
                    cullables.RemoveAt(i);
            }
        }

        /// <summary>
        /// Searches from the end, so when a GameObject appears more than once, the last entry is
        /// returned; null if none match.
        /// </summary>
        public Cullable getCullable(GameObject GO)
        {
            for (var i = cullables.Count - 1; i >= 0; i--)
            {
                if (cullables[i] != null && cullables[i].GO != null && cullables[i].GO == GO)
                {
                    return cullables[i];
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A placement cell. empty marks any occupancy, while blocksObjects and blocksCharacters mark
    /// what the occupant prevents; occupyGNodes sets these flags and never clears them.
    /// </summary>
    [Serializable]
    public class GNode
    {
        public Vector2 position;
        public bool empty = true;
        public bool blocksObjects = false;
        public bool blocksCharacters = false;

        public GNode() { }

        public GNode(Vector2 Position)
        {
            position = Position;
        }

        public GNode(GNode _gNode)
        {
            position = _gNode.position;
            empty = _gNode.empty;
            blocksCharacters = _gNode.blocksCharacters;
            blocksObjects = _gNode.blocksObjects;
        }

        public GNode(GNode.SaveState saveState)
        {
            position = Helpers.fromSimpleVect2(saveState.position);
            empty = saveState.empty;
            blocksCharacters = saveState.blocksCharacters;
            blocksObjects = saveState.blocksObjects;
        }

        /// <summary>
        /// Checks an n×n block starting at this node and extending toward +x and −z. Each neighbour
        /// must exist in currentObjectGrid, because getGNode is called without searchAllGrids, and
        /// must be empty. Sizes other than 1 to 4 fall through to false.
        /// </summary>
        public bool canSpawnGObject(GridObjectPreset gObject)
        {
            if(!empty)
            {
                return false;
            }

            // The node's 2D position stores world z in its y component, so it is lifted back into
            // x/z space before the offsets are applied.
            Vector3 pos = new Vector3(position.x, 0, position.y);
            const int distance = 600;
            // A size of 1 needs only this node's own empty flag, which has already been checked.
            if (gObject.size == 1)
            {
                return true;
            }
            else if (gObject.size == 2)
            {
                // Example: a node at (1200, 600) with size 2 also needs cells at (1800, 600),
                // (1800, 0) and (1200, 0).
                var right = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, 0));
                var rightBack = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, -distance));
                var back = Core.WorldGrid.getGNode(pos + new Vector3(0, 0, -distance));
                if (right != null && right.empty && rightBack != null && rightBack.empty && back != null && back.empty)
                {
                    return true;
                }
            }
            else if (gObject.size == 3)
            {
                var right = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, 0));
                var right2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, 0));

                var back = Core.WorldGrid.getGNode(pos + new Vector3(0, 0, -distance));
                var backRight = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, -distance));
                var backRight2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, -distance));

                var back2 = Core.WorldGrid.getGNode(pos + new Vector3(0, 0, -distance * 2));
                var back2Right = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, -distance * 2));
                var back2Right2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, -distance * 2));

                if (right != null && right.empty && right2 != null && right2.empty && back != null && back.empty && backRight != null && backRight.empty && backRight2 != null && backRight2.empty &&
                    back2 != null && back2.empty && back2Right != null && back2Right.empty && back2Right2 != null && back2Right2.empty)
                {
                    return true;
                }
            }
            else if (gObject.size == 4)
            {
                // Size 4 checks the 15 other cells of a 4×4 block, with offsets from 0 to 3 steps
                // of 600 on each axis.
                var right = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, 0));
                var right2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, 0));
                var right3 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 3, 0, 0));

                var back = Core.WorldGrid.getGNode(pos + new Vector3(0, 0, -distance));
                var backRight = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, -distance));
                var backRight2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, -distance));
                var backRight3 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 3, 0, -distance));

                var back2 = Core.WorldGrid.getGNode(pos + new Vector3(0, 0, -distance * 2));
                var back2Right = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, -distance * 2));
                var back2Right2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, -distance * 2));
                var back2Right3 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 3, 0, -distance * 2));

                var back3 = Core.WorldGrid.getGNode(pos + new Vector3(0, 0, -distance * 3));
                var back3Right = Core.WorldGrid.getGNode(pos + new Vector3(distance, 0, -distance * 3));
                var back3Right2 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 2, 0, -distance * 3));
                var back3Right3 = Core.WorldGrid.getGNode(pos + new Vector3(distance * 3, 0, -distance * 3));

                if (right != null && right.empty && right2 != null && right2.empty && right3 != null && right3.empty &&
                    back != null && back.empty && backRight != null && backRight.empty && backRight2 != null && backRight2.empty && backRight3 != null && backRight3.empty &&
                    back2 != null && back2.empty && back2Right != null && back2Right.empty && back2Right2 != null && back2Right2.empty && back2Right3 != null && back2Right3.empty &&
                    back3 != null && back3.empty && back3Right != null && back3Right.empty && back3Right2 != null && back3Right2.empty && back3Right3 != null && back3Right3.empty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Serializable form that stores the position as a two-float array through the Helpers
        /// conversion.
        /// </summary>
        public class SaveState
        {
            public bool empty;
            public bool blocksObjects;
            public bool blocksCharacters;

            public float[] position = new float[2];

            public SaveState() { }
            public SaveState(GNode _gNode)
            {
                position = Helpers.toSimpleVect2(_gNode.position);
                empty = _gNode.empty;
                blocksCharacters = _gNode.blocksCharacters;
                blocksObjects = _gNode.blocksObjects;
            }
        }
    }

    /// <summary>
    /// distance is derived as the world generator's chunk size divided by nodesPerChunk; for
    /// example, 6000 / 10 gives 600. A fresh World grid is created only when no game is being
    /// loaded, since loading builds its own through SaveState.loadValues.
    /// </summary>
    void Awake()
    {
        if (Core.WorldGenerator != null)
        {
            distance = (int) Core.WorldGenerator.chunkSize / nodesPerChunk;

            if (!Core.loadingGame && !Core.loadedGame)
            {
                currentGrid = new Grid("World", Grid.Type.world);
                grids.Add(currentGrid);
            }
        }
    }

	/// <summary>
	/// The objects database is populated before anything else. The culling poll starts only when a
	/// world generator exists and view culling is enabled.
	/// </summary>
	void Start () 
    {
        gridObjectsDatabase.populateDict();

         if (Core.WorldGenerator != null && Core.useViewCulling)
         {
             StartCoroutine(refreshPlayerPos());
         }
	}

    /// <summary>
    /// Leaves currentGrid unchanged when no grid has that name.
    /// </summary>
    public void setGrid(string _name)
    {
        for(var i = 0; i < grids.Count; i++)
        {
            if (grids[i].name == _name)
            {
                currentGrid = grids[i];
                return;
            }
        }
    } 

    public Grid getGrid(string _name)
    {
        for(var i = 0; i < grids.Count; i++)
        {
            if(grids[i].name == _name)
            {
                return grids[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Each grid makes itself current while it registers, so currentGrid ends on the last grid in
    /// the list.
    /// </summary>
    public void registerCullables()
    {
        for(var i = 0; i < grids.Count; i++)
        {
            grids[i].registerCullables();
        }
    }

    /// <summary>
    /// The list is cleared afterwards, so a second call registers nothing.
    /// </summary>
    public void registerOnStartObjects()
    {
        for (var i = 0; i < objsToRegisterOnStart.Count; i++)
        {
            if (objsToRegisterOnStart[i] != null)
            {
                objsToRegisterOnStart[i].registerMe();
            }
        }

        objsToRegisterOnStart.Clear();
    }

    /// <summary>
    /// Runs for the lifetime of the coroutine and waits a random 0.4 to 0.6 seconds between checks.
    /// </summary>
    IEnumerator refreshPlayerPos()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(.4f, .6f));

            // Refreshing is skipped until world generation has finished, while there is no player,
            // and while an outside location is loading.
            if (Core.worldGenFinished() && Core.Player != null && !Core.outsideLocations.loading)
            {
                refreshPosition(Core.Player._transform.position, false, false);
            }
        }
    }

    /// <summary>
    /// Every spawned object is registered into currentGrid as a normal cullable.
    /// </summary>
    public void registerGOs()
    {
        for (var i = 0; i < spawnedGOs.Count; i++)
        {
            registerToNode(spawnedGOs[i], Cullable.Type.normal);
        }
    }

    /// <summary>
    /// All nodes in all grids are forced to leave, whichever grid is current.
    /// </summary>
    public void leaveAll()
    {
        for(var i = 0; i < grids.Count; i++)
        {
            grids[i].leave();
        }
    }

    /// <summary>
    /// For every biome GNode that blocks objects, the A* graph nodes nearest its four corners are
    /// marked unwalkable, so paths route around blocked cells.
    /// </summary>
    public void occupyRoadGraph()
    {
        for(var biome = 0; biome < Core.WorldGenerator.bigBiomes.Count; biome++)
        {
            Grid biomeGrid = Core.WorldGenerator.bigBiomes[biome].grid;

            {
                for(var gNode = 0; gNode < biomeGrid.gNodes.Count; gNode++)
                {
                    GNode curr = biomeGrid.gNodes[gNode];
                    if(curr.blocksObjects)
                    {
                        // dir 0 to 3 select the corners (−x,+z), (+x,+z), (−x,−z) and (+x,−z),
                        // each offset by half the cell spacing.
                        for(var dir = 0; dir < 4; dir++)
                        {
                            Vector3 pos3 = new Vector3(curr.position.x, 0 , curr.position.y);
                            if(dir == 0)
                            {
                                pos3 += new Vector3(-distance / 2, 0, distance / 2);
                            }
                            else if (dir == 1)
                            {
                                pos3 += new Vector3(distance / 2, 0, distance / 2);
                            }
                            else if (dir == 2)
                            {
                                pos3 += new Vector3(-distance / 2, 0, -distance / 2);
                            }
                            else if (dir == 3)
                            {
                                pos3 += new Vector3(distance / 2, 0, -distance / 2);
                            }
                            
			                // GetNearest picks the closest graph node to each corner, and that
			                // node is then flagged as not walkable.
			                GraphNode node = AstarPath.active.GetNearest(pos3).node;
                            node.Walkable = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Samples the bounds' footprint at distance spacing, plus its far edges, and marks each GNode
    /// hit as occupied. When a preset is given, its flags are used and the two bool parameters are
    /// ignored. Flags are only ever set to true, never cleared.
    /// </summary>
    public void occupyGNodes(Bounds bounds, GridObjectPreset preset = null, bool blocksObjects = true, bool blocksCharacters = true, bool searchAllGrids = false)
    {
        List<Vector3> realNodesPos = new List<Vector3>();
               
        int x = 0;
        int y = 0;

        // Adding one spacing before dividing rounds the count up. Example: with a width of 1000
        // and a spacing of 600, (1000 + 600) / 600 gives 2 columns, at min and min + 600.
        int xNodes = ((int)bounds.size.x + distance) / distance;
        int yNodes = ((int)bounds.size.z + distance) / distance;

        // Remainder used to reach the far edge: (1000 + 600) % 600 is 400, and 600 + 400 puts the
        // last column exactly on max x. A width of 1200 gives 3 columns and a remainder of 0,
        // which also lands on max.
        var xToAdd = (bounds.size.x + distance) % distance;
        var zToAdd = (bounds.size.z + distance) % distance;

        // Sampling starts at the footprint's minimum x/z corner, not its centre.
        Vector3 realPos = new Vector3((bounds.center.x - bounds.size.x / 2), 0, (bounds.center.z - bounds.size.z / 2));

        for (int i = 0; i < (xNodes * yNodes); i++)
        {
            Vector3 pos = new Vector3(realPos.x + (distance * x), 0, realPos.z + (distance * y));
            
            x++;
            if(x == xNodes)
            {
                x = 0;
                y++;
            }

            realNodesPos.Add(pos);
        }

        // do the right row
        for(int i = 0; i < xNodes; i++)
        {
            // Far-z edge: one sample per column at min z plus the full depth, so cells the regular
            // lattice stops short of are still covered.
            Vector3 pos = new Vector3(realPos.x + (distance * i),0 , realPos.z + (distance * (yNodes - 1)) + zToAdd);
            realNodesPos.Add(pos);
        }

        // do the bottom row
        for (int i = 0; i < yNodes; i++)
        {
            // Far-x edge: one sample per row at min x plus the full width.
            Vector3 pos = new Vector3(realPos.x + (distance * (xNodes - 1)) + xToAdd, 0, realPos.z + (distance * i));
            realNodesPos.Add(pos);
        }

        // do the bottom/right corner
        Vector3 cornerPos = new Vector3(realPos.x + (distance * (xNodes - 1)) + xToAdd, 0, realPos.z + (distance * (yNodes - 1)) + zToAdd);
        // The far corner is added separately because neither edge pass reaches both maxima at
        // once. Duplicate positions are harmless, since flags are only ever set to true.
        realNodesPos.Add(cornerPos);

        // With searchAllGrids false, sample points outside currentObjectGrid find no GNode and are
        // skipped.
        for (var i = 0; i < realNodesPos.Count; i++)
        {
            GNode gNode = getGNode(realNodesPos[i], searchAllGrids);
            if (gNode != null)
            {
                gNode.empty = false;
                if (preset != null)
                {
                    if (preset.blocksObjects == true)
                    {
                        gNode.blocksObjects = preset.blocksObjects;
                    }
                    if (preset.blocksCharacters == true)
                    {
                        gNode.blocksCharacters = preset.blocksCharacters;
                    }
                    
                }
                else
                {
                    if (blocksObjects == true)
                    {
                        gNode.blocksObjects = blocksObjects;
                    }

                    if (blocksCharacters == true)
                    {
                        gNode.blocksCharacters = blocksCharacters;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Objects without a collider occupy only the GNode under their pivot, and the preset's
    /// blocking flags are not applied to it.
    /// </summary>
    public void occupyGNodes(GameObject go, GridObjectPreset preset)
    {
        if (go.GetComponent<Collider>() == null)
        {
            var node = getGNode(go.transform.position);
            if (node != null)
            {
                node.empty = false;
            }
        }
        else
        {
            occupyGNodes(go.GetComponent<Collider>().bounds, preset, true, true);
        }
    }

    /// <summary>
    /// Attaches a CullableObject if one is missing and marks it registered. Location objects stop
    /// there and are added to no node. Others get a new Cullable added to the first currentGrid
    /// node within half a spacing, and objects matching none fall back to the closest node.
    /// </summary>
    public void registerToNode(GameObject GO, Cullable.Type type = Cullable.Type.normal)
    {
        CullableObject cullable = GO.GetComponent<CullableObject>();
        if (cullable == null)
        {
            cullable = GO.AddComponent<CullableObject>();
        }
        cullable.registered = true;
        Location location = GO.GetComponent<Location>();
        if(location != null)
        {
            return;
        }
        // A new wrapper is built on every call; Cullable defines no equality, so the Contains
        // checks below compare references only.
        Cullable cullableRes = new Cullable(GO, type);
        MapElement element = GO.GetComponent<MapElement>();
        if(element != null)
        {
            cullableRes.isMapElement = true;
        }

        // The component itself is tracked on the grid, once, so it can be saved by ID.
        if (!currentGrid.cullables.Contains(cullable))
        {
            currentGrid.cullables.Add(cullable);
        }

        for (var i = 0; i < currentGrid.nodes.Count; i++)
        {
            Node node = currentGrid.nodes[i];

            var pos3 = GO.transform.position;
            var pos = node.position;
            // Half-spacing test on both axes. A point exactly on a cell border matches the earlier
            // node in the list.
            if (Mathf.Abs(pos3.x - pos.x) <= distance / 2 && Mathf.Abs(pos3.z - pos.y) <= distance / 2)
            {
                if (!node.cullables.Contains(cullableRes))
                {
                    node.cullables.Add(cullableRes);
                }
                if (cullable != null)
                {
                    cullable.node = node;
                }
                return;
            }
        }

        // The fallback registers a plain normal Cullable and sets neither isMapElement nor the
        // component's node.
        registerToClosestNode(GO);
    }

    /// <summary>
    /// Registers an object that spans several cells. It samples its footprint at distance spacing
    /// and adds one shared Cullable to every currentGrid node near a sample. Unlike registerToNode,
    /// Location objects are included and flagged isLocation.
    /// </summary>
    public void registerToNodes(GameObject GO, Vector2 size, Cullable.Type type = Cullable.Type.normal)
    {
        CullableObject cullable = GO.GetComponent<CullableObject>();
        if(cullable == null)
        {
            cullable = GO.AddComponent<CullableObject>();
        }
        cullable.registered = true;

        Cullable cullableRes = new Cullable(GO, type);
        Location location = GO.GetComponent<Location>();
        if (location != null)
        {
            cullableRes.isLocation = true;
        }
        MapElement element = GO.GetComponent<MapElement>();
        if (element != null)
        {
            cullableRes.isMapElement = true;
        }
        if (!currentGrid.cullables.Contains(cullable))
        {
            currentGrid.cullables.Add(cullable);
        }
        List<Vector3> realNodesPos = new List<Vector3>();

        int x = 0;
        int y = 0;
        
        // The counts round up from the given size. Example: a size of (1200, 600) with a spacing
        // of 600 gives 3 by 2 samples.
        int xNodes = ((int) size.x + distance) / distance;
        int yNodes = ((int) size.y + distance) / distance;

        Vector3 realPos = new Vector3(GO.transform.position.x - (size.x / 2), 0 , GO.transform.position.z - (size.y / 2));
        // When a Collider is present, the start corner comes from its bounds. The given size
        // still sets how many sample points there are.
        if(GO.GetComponent<Collider>() != null)
        {
            var collider = GO.GetComponent<Collider>();
            realPos = new Vector3(collider.bounds.center.x - collider.bounds.size.x / 2, 0, collider.bounds.center.z - collider.bounds.size.z / 2);
        }

        // Row-major sampling from the start corner, without the far-edge passes that occupyGNodes
        // adds.
        for (int i = 0; i < (xNodes * yNodes); i++)
        {
           Vector3 pos = new Vector3(realPos.x + (distance * x), 0, realPos.z + (distance * y));

            x++;
            if (x == xNodes)
            {
                x = 0;
                y++;
            }

            realNodesPos.Add(pos);
        }

        // Each node is tested against every sample, so the cost grows with nodes times samples. A
        // node matched by several samples is still added only once.
        for (var i = 0; i < currentGrid.nodes.Count; i++)
        {
            Node node = currentGrid.nodes[i];

            var pos = node.position;
            for(var j = 0; j < realNodesPos.Count; j++)
            {
                var pos3 = realNodesPos[j];
                if (Mathf.Abs(pos3.x - pos.x) <= distance / 2 && Mathf.Abs(pos3.z - pos.y) <= distance / 2)
                {
                    if (!node.cullables.Contains(cullableRes))
                    {
                        node.cullables.Add(cullableRes);
                    }
                    // The component keeps the list of all nodes it was added to.
                    if (!cullable.nodes.Contains(node))
                    {
                        cullable.nodes.Add(node);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear nearest-node search by Core.trueDistance. Nothing happens when the grid has no nodes.
    /// </summary>
    public void registerToClosestNode(GameObject GO)
    {
        if (currentGrid.nodes.Count == 0)
        {
            return;
        }

        int index = 0;
        // Only nodes closer than 10000 can replace the starting index; if none is that close, node
        // 0 receives the object.
        float closestDist = 10000;
        for (var i = 0; i < currentGrid.nodes.Count; i++)
        {
            float dist = Core.trueDistance(GO.transform.position, new Vector3(currentGrid.nodes[i].position.x, 0, currentGrid.nodes[i].position.y));
            if (dist < closestDist)
            {
                closestDist = dist;
                index = i;
            }
        }

        currentGrid.nodes[index].cullables.Add(new WorldGrid.Cullable(GO, Cullable.Type.normal));
    }

    /// <summary>
    /// Returns the first currentGrid node whose cell contains pos, or null.
    /// </summary>
    public Node getNode(Vector3 pos)
    {
        for (var i = 0; i < currentGrid.nodes.Count; i++)
        {
            if (inVicinityOfNode(pos, currentGrid.nodes[i]))
            {
                return currentGrid.nodes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// With searchAllGrids, every big biome grid is scanned in order and the first match wins;
    /// otherwise only currentObjectGrid is searched.
    /// </summary>
    public GNode getGNode(Vector3 pos, bool searchAllGrids = false)
    {
        if (searchAllGrids)
        {
            for (var i = 0; i < Core.WorldGenerator.bigBiomes.Count; i++)
            {
                for (var j = 0; j < Core.WorldGenerator.bigBiomes[i].grid.gNodes.Count; j++)
                {
                    if (inVicinityOfGNode(pos, Core.WorldGenerator.bigBiomes[i].grid.gNodes[j]))
                    {
                        return Core.WorldGenerator.bigBiomes[i].grid.gNodes[j];
                    }
                }
            }
        }
        else
        {
            for (var i = 0; i < currentObjectGrid.gNodes.Count; i++)
            {
                if (inVicinityOfGNode(pos, currentObjectGrid.gNodes[i]))
                {
                    return currentObjectGrid.gNodes[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The z of pos is compared with the node's y, because 2D node positions store world z in y.
    /// distance / 2 is integer division.
    /// </summary>
    public bool inVicinityOfNode(Vector3 pos, Node node)
    {
        var pos2 = node.position;

        if (Mathf.Abs(pos.x - pos2.x) <= distance / 2 && Mathf.Abs(pos.z - pos2.y) <= distance / 2)
        {
            return true;
        }

        return false;
    }

    public bool inVicinityOfGNode(Vector3 pos, GNode node)
    {
        var pos2 = node.position;

        if (Mathf.Abs(pos.x - pos2.x) <= distance / 2 && Mathf.Abs(pos.z - pos2.y) <= distance / 2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Nodes whose centre lies within Screen.width + 500 on x and Screen.height + 500 on z of pos
    /// are entered, and all others leave. The instant path does it in one frame; otherwise the work
    /// is spread over frames by a coroutine.
    /// </summary>
    public void refreshPosition(Vector3 pos, bool instant = false, bool force = false)
    {
        if (instant == true)
        {
            // Example: on a 1920×1080 screen, nodes within 2420 on x and 1580 on z count as
            // visible.
            int cullDistanceX = Screen.width + 500;
            int cullDistanceY = Screen.height + 500;

            for (var i = 0; i < currentGrid.nodes.Count; i++)
            {
                Vector2 nodePos = currentGrid.nodes[i].position;
                if (Mathf.Abs(pos.x - nodePos.x) <= cullDistanceX && Mathf.Abs(pos.z - nodePos.y) <= cullDistanceY)
                {
                    currentGrid.nodes[i].enter(force);
                }
                else
                {
                    currentGrid.nodes[i].leave(force);
                }
            }
        }
        else
        {
            // Each non-instant call starts a new coroutine, and one started earlier may still be
            // running through the same node list.
            StartCoroutine(refreshNodes(pos, force));
        }
    }

    /// <summary>
    /// Forces every node in currentGrid to enter, regardless of distance or entered state.
    /// </summary>
    public void enterAllNodes()
    {
        for (var i = 0; i < currentGrid.nodes.Count; i++)
        {
            currentGrid.nodes[i].enter(true);
        }
    }

    IEnumerator refreshNodes(Vector3 pos, bool force = false)
    {
        int cullDistanceX = Screen.width + 500;
        int cullDistanceY = Screen.height + 500;

        for (var i = 0; i < currentGrid.nodes.Count; i++)
        {
            Vector2 nodePos = currentGrid.nodes[i].position;
            if (Mathf.Abs(pos.x - nodePos.x) <= cullDistanceX && Mathf.Abs(pos.z - nodePos.y) <= cullDistanceY)
            {
                currentGrid.nodes[i].enter(force);
                // The coroutine waits a frame only after entering a node, so the show work is
                // spread over frames while leaves run back to back.
                yield return 0;
            }
            else
            {
                currentGrid.nodes[i].leave(force);
            }
        }
    }
}
