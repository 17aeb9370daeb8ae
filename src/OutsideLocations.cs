using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Locations outside the world (dreams, places the story takes the player to). Each is loaded once,
/// far beyond the world's edge, with its own culling grid named after it; the player is moved there
/// and back. A dream moves the player itself (Dreams); a plain outside location keeps the place the
/// player left the world from.
/// </summary>
public class OutsideLocations : MonoBehaviour
{
	public List<GameObject> locationsToSpawn = new List<GameObject>();
	public Dictionary<string, Location> spawnedLocations = new Dictionary<string, Location>();
	public bool loading;
	public bool playerInOutsideLocation;
	public bool returningToWorld;
	public bool addedNewLocation;
	public string currentLocation;
	public Vector3 returnPosition;

	/// <summary>The first outside location lies this far north of the world's centre, the next ones further on.</summary>
	public static float distance = 60000f;

	/// <summary>
	/// The culling grid of an outside location, chunk-sized around pos; an existing grid of that
	/// name is returned as it is.
	/// </summary>
	public static WorldGrid.Grid createGrid(string name, Vector3 pos)
	{
		WorldGrid.Grid grid = Core.WorldGrid.getGrid(name);
		if (grid == null) {
			grid = new WorldGrid.Grid(name, WorldGrid.Grid.Type.outsideLocation, pos);
			grid.createNodesAt(pos, Core.WorldGrid.chunkSize, Core.WorldGrid.chunkSize);
			Core.WorldGrid.grids.Add(grid);
		}
		return grid;
	}

	/// <summary>
	/// Loads the location (unless it is still there), then hands over to the dreams, which call
	/// onSpawnedLocation back.
	/// </summary>
	public void prepareLocation(string locationName)
	{
		loading = true;
		if (!playerInOutsideLocation && !Core.dreams.dreaming && Core.worldGenFinished())
			returnPosition = Core.Player._transform.position;
		currentLocation = locationName;
		StartCoroutine(spawnLocation(locationName));
	}

	IEnumerator spawnLocation(string locationName)
	{
		Location location;
		spawnedLocations.TryGetValue(locationName, out location);
		if (location == null) {
			Application.LoadLevelAdditive(locationName);
			yield return null;

			GameObject go = GameObject.Find(locationName);
			location = go.GetComponent<Location>();
			location.activateCharacters(false);
			go.name = locationName + "_done";
			GameObject holder = Core.WorldGenerator != null ? Core.WorldGenerator.OutsideLocationsGO : null;
			go.transform.parent = holder != null ? holder.transform : Core.Locations.transform;

			WorldGrid.Grid grid = Core.WorldGrid.getGrid(locationName);
			if (grid == null) {
				int count = 0;
				for (int i = 0; i < Core.WorldGrid.grids.Count; i++) {
					if (Core.WorldGrid.grids[i].type == WorldGrid.Grid.Type.outsideLocation)
						count++;
				}
				grid = createGrid(locationName, new Vector3(0, 0, distance + count * 2 * Core.WorldGrid.chunkSize));
			}
			go.transform.position = grid.position;

			// Its objects and the location itself go into its own grid; the current grid stays.
			WorldGrid.Grid current = Core.WorldGrid.currentGrid;
			location.addObjectsToGrid();
			location.addToWorldGrid();
			Core.WorldGrid.currentGrid = current;

			spawnedLocations[locationName] = location;
			for (int i = locationsToSpawn.Count - 1; i >= 0; i--) {
				if (locationsToSpawn[i] == null || locationsToSpawn[i].name == locationName)
					locationsToSpawn.RemoveAt(i);
			}
			addedNewLocation = true;

			// Stays hidden until world generation has finished.
			if (!Core.worldGenFinished())
				go.SetActive(false);
		}

		if (Core.dreams.dreamPrepared)
			Core.dreams.dreamLocation = location;
		Core.dreams.onLocationSpawned();
	}

	/// <summary>
	/// Called by the dreams once the location is there. During world generation (the first play's
	/// tutorial dream) generation goes on; otherwise the player is taken in, a dream having already
	/// moved the player.
	/// </summary>
	public void onSpawnedLocation()
	{
		loading = false;
		if (!Core.worldGenFinished()) {
			Core.WorldGenerator.onPrepareTutorial();
			return;
		}
		Location location = spawnedLocations[currentLocation];
		location.gameObject.SetActive(true);
		if (Core.dreams.dreaming) {
			location.enter(true);
			return;
		}
		playerInOutsideLocation = true;
		Core.Player.teleportTo(location.playerSpawn.transform.position);
		enterLocation();
	}

	void enterLocation()
	{
		Core.WorldGrid.getGrid("World").leave();
		Core.WorldGrid.setGrid(currentLocation);
		Core.WorldGrid.refreshPosition(Core.Player._transform.position, true, true);
	}

	public void returnToWorld()
	{
		returnToWorld(true, true);
	}

	/// <summary>
	/// Leaves the outside location for the world: movePlayer puts the player back where they left
	/// the world, fade goes through a black screen.
	/// </summary>
	public void returnToWorld(bool movePlayer, bool fade)
	{
		if (!fade) {
			leaveLocation(movePlayer);
			return;
		}
		Core.forbidInputs = true;
		Core.UI.tweenBlackScreen(Color.black, 0.5f);
		Core.Controller.Invoke(() => {
			leaveLocation(movePlayer);
			Core.forbidInputs = false;
			Core.UI.tweenBlackScreen(new Color(0, 0, 0, 0), 0.5f);
		}, 0.5f);
	}

	void leaveLocation(bool movePlayer)
	{
		returningToWorld = true;
		playerInOutsideLocation = false;
		Location location;
		if (currentLocation != null && spawnedLocations.TryGetValue(currentLocation, out location) && location != null)
			location.leave(true);
		Core.WorldGrid.setGrid("World");
		if (movePlayer) {
			Core.Player.teleportTo(returnPosition);
			Core.WorldGrid.refreshPosition(Core.Player._transform.position, true, true);
		}
		// Locations entered now come in at once (Location.activateOverTime reads the flag).
		Core.Controller.waitFramesAndRun(() => returningToWorld = false, 3);
	}

	public void leaveAllLocations()
	{
		foreach (Location location in spawnedLocations.Values) {
			if (location != null)
				location.leave(true);
		}
	}

	public class SaveState
	{
		public List<string> names = new List<string>();
		public List<int> locationIDs = new List<int>();
		public List<string> locationsToSpawn = new List<string>();
		public bool playerInOutsideLocation;
		public string currentLocation;
		public Vector3 returnPosition;

		public SaveState() {}

		public SaveState(OutsideLocations outside)
		{
			foreach (KeyValuePair<string, Location> pair in outside.spawnedLocations) {
				if (pair.Value != null) {
					names.Add(pair.Key);
					locationIDs.Add(Core.getIDFrom(pair.Value.gameObject));
				}
			}
			for (int i = 0; i < outside.locationsToSpawn.Count; i++) {
				if (outside.locationsToSpawn[i] != null)
					locationsToSpawn.Add(outside.locationsToSpawn[i].name);
			}
			playerInOutsideLocation = outside.playerInOutsideLocation;
			currentLocation = outside.currentLocation;
			returnPosition = outside.returnPosition;
		}

		/// <summary>Runs after every object is loaded; a player saved in an outside location is taken back in once the world is set up.</summary>
		public void loadValues(OutsideLocations outside)
		{
			outside.spawnedLocations.Clear();
			for (int i = 0; i < names.Count; i++) {
				GameObject go = Core.getGOFromID(locationIDs[i]);
				outside.spawnedLocations[names[i]] = go != null ? go.GetComponent<Location>() : null;
			}
			outside.locationsToSpawn.Clear();
			for (int i = 0; i < locationsToSpawn.Count; i++)
				outside.locationsToSpawn.Add(Resources.Load("LocationPresets/" + locationsToSpawn[i], typeof(GameObject)) as GameObject);
			outside.playerInOutsideLocation = playerInOutsideLocation;
			outside.currentLocation = currentLocation;
			outside.returnPosition = returnPosition;
			if (playerInOutsideLocation)
				Core.Controller.waitFramesAndRun(outside.enterLocation, 6);
		}
	}
}
