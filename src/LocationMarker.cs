/*
 * Loads a location scene additively by name and places its root object at this marker. The loaded
 * scene must contain an object named exactly like the scene, which is looked up, hidden, renamed
 * with a "_done" suffix and parented under a holder or Core.Locations. spawnLocation also turns
 * the location by a quarter-turn angle, shifts it by the matching rotation of centerOffset and
 * registers it with the world generator during random generation. It then re-shows or hides the
 * location depending on generation progress and finally invokes onSpawnedLocation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LocationMarker : MonoBehaviour
{
	public locationMarkerDelegate onSpawnedLocation;
	public bool playerBase = false;
	public Object locationObj;
	public string locationName;
	public List<Object> locationObjs;
	[SerializeField]
	public int rotation;
	/// <summary>
	/// Set by spawnLocation to the spawned root object; hideLocation deactivates it.
	/// </summary>
	public GameObject thisLocation;
	public bool inRange = false;
	public bool randomized = false;
	/// <summary>
	/// Offset from the marker to the location root, rotated by spawnLocation to match the chosen
	/// angle before it is added to the marker position.
	/// </summary>
	public Vector3 centerOffset;
	/// <summary>
	/// When true, spawnLocation hands the spawned location to WorldGenerator.playerBase.
	/// </summary>
	public bool isPlayerBaseMarker = false;
	public bool addLocationToListOnAwake = false;
	public bool addMapElement = false;
	public bool mapElementNoRandomRot = false;
	public bool showMapElementByDefault = false;
	/// <summary>
	/// Passed to occupyGNodes when the spawned location claims world grid nodes.
	/// </summary>
	public GridObjectPreset gridObjPreset;

	public void hideLocation()
	{
		if (thisLocation != null)
		{
			thisLocation.SetActive(false);
		}
		// Each call adds one more subscription, so after repeated calls the handler runs once per
		// call when the delegate fires.
		onSpawnedLocation += new locationMarkerDelegate(onSpawnLocation);
	}

	void Start ()
	{
		if (Application.isPlaying && Core.useViewCulling == true)
		{
		}
	}
	
	public IEnumerator spawnScene(string _sceneName, GameObject sceneHolder)
	{
		Application.LoadLevelAdditive(_sceneName);
		
		// Waits one frame so the additively loaded objects exist before GameObject.Find looks for
		// them.
		yield return null;
		
		var go = GameObject.Find(_sceneName);
		go.SetActive(false);
		
		//automatically rename this scene:
		go.name = go.name + "_done";
		go.transform.position = transform.position;
		go.transform.rotation = transform.rotation;

		if (sceneHolder != null)
			go.transform.parent = sceneHolder.transform;
		else
			go.transform.parent = Core.Locations.transform;

		if (addMapElement == true)
		{
			var mapElement = go.GetComponent<MapElement>();
			if (mapElement == null)
			{
				mapElement = go.AddComponent<MapElement>();
			}

			mapElement.elementName = _sceneName;
			if (mapElementNoRandomRot == true)
			{
				// Without this flag the map element keeps whatever rotation it already had instead
				// of the marker's yaw.
				mapElement.rotation = transform.rotation.eulerAngles.y;
			}

			if (showMapElementByDefault == true)
			{
				Core.Map.showElement(mapElement);
			}
		}

		// While generation is still running the object stays inactive and is queued for the
		// generator to reactivate; otherwise it is shown at once.
		if (Core.WorldGenerator != null && Core.WorldGenerator.finished== false)
		{
			Core.WorldGenerator.objectsToReactivate.Add(go);
		}
		else
		{
			go.SetActive(true);
		}
	}
	

	
	
	
	
	
	public IEnumerator spawnLocation(GameObject locationHolder, bool asynchronous = false)
	{
		AsyncOperation async = null;

		if (asynchronous == true)
		{
			async = Application.LoadLevelAdditiveAsync(locationName);
			yield return async;
		}
		else
		{
			Application.LoadLevelAdditive(locationName);
		}

		//we need at least one frame for awake to call fully
		if ((async != null && !async.isDone) || asynchronous == false)
		{
			yield return null;
		}


		// Find returns null if the scene has no root object named like the scene, and the next
		// line then fails.
		var go = GameObject.Find(locationName);
		Location location = go.GetComponent<Location>();
		location.activateCharacters(false);

		go.SetActive(false);
		//automatically rename this scene:
		go.name = go.name + "_done";	
		if (locationHolder != null)
			go.transform.parent = locationHolder.transform;
		else
			go.transform.parent = Core.Locations.transform;


		// For a dontRotate location the current yaw replaces this value, rounded to quarter turns:
		// 350 degrees gives 3.89, rounds to 4, and 4 % 4 gives 0.
		var randomRot = Core.getRandomHalfRotation();
		// A location that keeps its own yaw takes the offset for that yaw (to the nearest quarter turn).
		if (location.dontRotate)
			randomRot = Mathf.RoundToInt(go.transform.eulerAngles.y / 90f) % 4 * 90;
		Vector3 trueOffset = Vector3.zero;
		// With centerOffset (2,0,5), 0 gives (-2,0,-5), 90 gives (-5,0,2), 180 gives (2,0,5) and
		// 270 gives (5,0,-2); any other angle leaves the offset at zero.
		if (randomRot == 0)
		{
			trueOffset = new Vector3(-centerOffset.x, centerOffset.y, -centerOffset.z);
		}
		else if (randomRot == 90)
		{
			trueOffset = new Vector3(-centerOffset.z, centerOffset.y, centerOffset.x);
		}
		else if (randomRot == 180)
		{
			trueOffset = new Vector3(centerOffset.x, centerOffset.y, centerOffset.z);
		}
		else if (randomRot == 270)
		{
			trueOffset = new Vector3(centerOffset.z, centerOffset.y, -centerOffset.x);
		}

		go.transform.position = transform.position + trueOffset;

		var mapElement = go.GetComponent<MapElement>();
		if (mapElement == null)
		{
			mapElement = go.AddComponent<MapElement>();
			mapElement.selectable = false;
		}

		if (!location.dontRotate)
			go.transform.eulerAngles = new Vector3(0, randomRot, 0);
		else
			go.transform.eulerAngles = new Vector3(0, go.transform.eulerAngles.y, 0);
		
		go.SetActive(true);
		thisLocation = go;
		// Core.WorldGenerator is dereferenced here whenever random generation is on; outside
		// locations skip difficulty assignment, the generator list and grid occupancy.
		if (Core.randomGeneration == true && Core.WorldGenerator.finished == false && location.isOutsideLocation == false)
		{
			location.assignDifficulty();
			Core.WorldGenerator.locations.Add(location);

			Biome thisBiome = Biome.getBiomeAtPos(go.transform.position);
			if (thisBiome != null)
			{
				// Switches the world grid to the big-biome grid at the location's position before
				// occupying nodes; with no biome there, the current grid is kept.
				Core.WorldGrid.currentObjectGrid = Core.WorldGenerator.getOrAddBigBiome(thisBiome.type).grid;
			}
				

			Core.WorldGrid.occupyGNodes(go, gridObjPreset);
		}

		// The location stays active through the registration above and is hidden again while world
		// generation is still running.
		if (!Core.worldGenFinished())
		{
			go.SetActive(false);
		}

		if (isPlayerBaseMarker == true)
		{
			Core.WorldGenerator.playerBase = thisLocation;
		}
		
		// Texture unloading and subscribers run one frame after the location is placed.
		yield return 0;
		Core.Controller.unloadTextures();

		if (onSpawnedLocation != null)
		{
			onSpawnedLocation();
		}
	}
	
	private void onSpawnLocation()
	{
	}
	
	public void refreshThis()
	{
		refresh();
		Core.Controller.destroyDuplicateCores();
	}
	
	public void refresh()
	{
		return;
	}

	void OnDrawGizmos()
	{

	}

	
}
