using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class Location : MonoBehaviour
{
	//*Saveable*//
	public List<EventTriggers> events = new List<EventTriggers>();
	public List<Waypoint> waypoints = new List<Waypoint>();
	public List<Waypoint> waypointsInside = new List<Waypoint>();
	public List<CharacterSpawnPoint> spawnPoints = new List<CharacterSpawnPoint>();
	public List<InventoryRandom> containersToRandomize = new List<InventoryRandom>();
	public string music;
	public bool playerBase;
	public bool dontRotate;
	public bool dontSave;
	public List<Character> charactersList = new List<Character>();
	public List<Door> doorsList = new List<Door>();
	public List<Window> windowsList = new List<Window>();
	public List<Item> itemsList = new List<Item>();
	public List<GameObject> objects = new List<GameObject>();
	public List<CullableObject> cullableObjects = new List<CullableObject>();
	public List<Character> charactersCheckingOut = new List<Character>();
	public bool initialized;
	public bool finishedLoading;
	public bool entered;
	public bool noDiscoverPopup;
	public bool isSubLocation;
	public bool isUnderground;
	public bool isOutsideLocation;
	public bool isPrologueLocation;
	public bool addToLocationListOnAwake;
	public bool discoveredOnStart;
	public int difficulty;
	public TimeAndDay timeLeft;
	//*Saveable*//

	public Vector3 playerSpawnPosition;
	bool loadedFromSave;
	public float musicVolume = 1;
	public GameObject nightMushroom;
	public Generator generator;
	public Transform characters;
	public DifficultyPreset difficultyPreset;
	public GameObject playerSpawn;
	bool createdCharactersList;
	public bool activatingOverTime;
	Transform trader;

	public GameObject nightGiftLocation;

	public Location bigLocation
	{
		get
		{
			if (!isSubLocation) {
				return this;
			}
			if (transform.parent != null && transform.parent.parent != null)
				return transform.parent.parent.GetComponent<Location>();

			return null;
		}
	}

	void Awake()
	{
		if (Application.isPlaying && !isSubLocation && Core.randomGeneration)
		{
			if (addToLocationListOnAwake) {
				Core.WorldGenerator.locations.Add (this);
			}

			if (!dontSave && !GetComponent<SaveableObject> ()) {
				Core.addToSaveable (gameObject);
			}
		}
	}

	void Start()
	{
		//Initiliaze certain parts of the Location if we're in the game
		//Note that Start() only gets called right after a scene load when the object was originally active in the editor

		if (Application.isPlaying)
		{
			if (discoveredOnStart)
				discoverMe (false);

			if (!loadedFromSave)
				initStuff2 ();

			if (!Core.randomGeneration) {
				activateCharacters (true);
				OnActivated ();
			}

			if ((!isSubLocation || (Core.WorldGenerator == null && Core.debugMode))) {
				assignInventoryItems ();

				assignSaveAbleObjectsToChildren (transform);

				if (!loadedFromSave) {
					for (int i = 0; i < containersToRandomize.Count; i++) {
						InventoryRandom inventory = containersToRandomize [i];
						if (inventory != null) {
							if (!inventory.GetComponent<NPC> ())
								inventory.permittedItems.Clear ();

							if (difficultyPreset != null) {
								inventory.permittedItems.Clear ();
								for (int j = 0; j < inventory.presets.Count; j++) {
									InventoryRandomPreset preset = containersToRandomize [i].presets [j];
									if (preset != null) {
										for (int k = 0; k < difficultyPreset.permittedItems.Count; k++) {
											for (int l = 0; l < preset.allowedItems.Count; l++) {
												if (preset.allowedItems [l] == difficultyPreset.permittedItems [k].type) {
													inventory.permittedItems.Add (difficultyPreset.permittedItems [k]);
												}
											}
										}
									}
								}
							}
							inventory.spawnItems ();
						}
					}
				}
			}
		}
	}

	public void spawnWorm()
	{
		Transform spawnersTransform = transform.Find ("WormSpawners");

		if (spawnersTransform != null) {
			WormsSpawner[] spawners = spawnersTransform.GetComponentsInChildren<WormsSpawner> ();
			List<WormsSpawner> validSpanwers = new List<WormsSpawner> ();
			if (spawners != null) {
				for (int i = 0; i < spawners.Length; i++) {
					if (Core.trueDistance (Core.Player._transform.position, spawners [i].transform.position) > 400) {
						validSpanwers.Add (spawners [i]);
					}
				}
			}
			if (validSpanwers.Count > 0) {
				validSpanwers [UnityEngine.Random.Range (0, validSpanwers.Count)].spawn ();
			}
		}
	}

	public void addToWorldGrid ()
	{
		if (GetComponent<Collider> () != null)
			Core.WorldGrid.registerToNodes (gameObject, new Vector2 (GetComponent<Collider> ().bounds.size.x, GetComponent<Collider> ().bounds.size.z), WorldGrid.Cullable.Type.large);
	}

	public void addObjectsToGrid ()
	{
		if (isOutsideLocation) {
			Core.WorldGrid.setGrid (Core.getTrueLocationName (name));
		} else {
			Core.WorldGrid.setGrid ("World");
		}
		for (int i = 0; i < cullableObjects.Count; i++) {
			if (cullableObjects[i] != null)
				cullableObjects [i].registerMe ();
		}
	}

	void initStuff2 ()
	{
		characters = transform.Find ("Characters");

		Transform waypointsTransform = transform.Find ("Waypoints");

		if (!Core.loadingGame) {
			waypoints.Clear ();
			waypointsInside.Clear ();
			if (waypointsTransform != null) {
				Waypoint[] waypointsArray = waypointsTransform.GetComponentsInChildren<Waypoint> ();
				for (int i = 0; i < waypointsArray.Length; i++) {
					if (waypointsArray [i] != null) {
						if (waypointsArray [i].inside) {
							waypointsInside.Add (waypointsArray [i]);
						} else {
							waypoints.Add (waypointsArray [i]);
						}
					}
				}
			}
		}

		if (generator != null) {
			generator.powerItems.Clear ();
			Item[] items = GetComponentsInChildren<Item> (true); //Using this because it shouldn't be too long through children (as in the whole location)
			for (int k = 0; k < items.Length; k++) {
				if (items [k].isLight) {
					generator.powerItems.Add (items [k]);
				}
			}
		}
	}

	public void initializeStuff()
	{
		initStuff2 ();
		containersToRandomize.Clear ();

		if (isSubLocation && transform.parent != null) {
			return;
		}

		if (!Core.loadingGame) {

			objects.Clear ();
			cullableObjects.Clear ();
			spawnPoints.Clear ();
			CharacterSpawnPoint[] spawnPointsArray = GetComponentsInChildren<CharacterSpawnPoint> ();
			for (int i = 0; i < spawnPointsArray.Length; i++) {
				spawnPoints.Add (spawnPointsArray [i]);
			}

			events.Clear();
			EventTriggers[] eventTriggerArray = GetComponentsInChildren<EventTriggers> ();
			for (int i = 0; i < eventTriggerArray.Length; i++) {
				for (int j = 0; j < eventTriggerArray [i].eventTriggers.Count; j++) {
					if (eventTriggerArray [i].eventTriggers [j].type == EventTrigger.Type.onEnterLocation || eventTriggerArray [i].eventTriggers [j].type == EventTrigger.Type.onExitLocation) {
						events.Add (eventTriggerArray [i]);
						break;
					}
				}
			}

			itemsList.Clear ();
			Item[] itemsArray = gameObject.GetComponentsInChildren<Item> ();
			for (int i = 0; i < itemsArray.Length; i++) {
				if (itemsArray [i].GetComponent<Rigidbody> () != null) {
					itemsList.Add (itemsArray [i]);
				}
			}

		}

		if (playerSpawn == null)
		{
			Transform spawnLocation = transform.Find("PlayerSpawn");
			if (spawnLocation != null) {
				playerSpawn = spawnLocation.gameObject;
			}
		}

		Character[] charactersArray = transform.GetComponentsInChildren<Character>(true);
		for (int i = 0; i < charactersArray.Length; i++)
		{
			if (!charactersArray[i].usesCustomWaypoints)
			{
				if (charactersArray[i].usesInsideWaypoints)
					charactersArray[i].setWaypoints(waypointsInside);
				else
					charactersArray[i].setWaypoints(waypoints);
			}
		}

		Transform[] transforms = GetComponentsInChildren<Transform>();
		foreach (Transform childTransform in transforms)
		{
			if (childTransform != transform)
			{
				InventoryRandom inventory = childTransform.GetComponent<InventoryRandom>();
				if (inventory != null)
				{
					inventory.inLocation = true;
					if (!inventory.excludeFromDifficultyRandomizer)
						containersToRandomize.Add(inventory);
				}
				RandomObjectSpawner[] spawners = childTransform.GetComponentsInChildren<RandomObjectSpawner>();
				for (int i = 0; i < spawners.Length; i++) {
					if (spawners[i] != null)
						spawners[i].isEnabled = false;
				}
				
			}
		}
	}

	void addPrefabToCachedObjects(GameObject gameObj)
	{
	}

	public void initObjectsAfterLoad()
	{
		Door[] doors = GetComponentsInChildren<Door>(true);
		for (int i = 0; i < doors.Length; i++)
		{
			if (doors[i] != null)
			{
				doors[i].initAfterLoadGame();
			}
		}
	}

	void assignSaveAbleObjectsToChildren(Transform destTransform)
	{
		if (dontSave)
			return;

		//For debugging
		if (Core.debugMode && Core.WorldGenerator == null)
			Core.addToSaveable (gameObject);

		for (int i = 0; i < destTransform.childCount; i++)
		{
			Transform currentTransform = destTransform.GetChild(i);
			SaveableObject save = currentTransform.GetComponent<SaveableObject>();
			if (save == null)
			{
				if (Core.debugMode && Core.WorldGenerator == null)
    				save = Core.addToSaveable (currentTransform.gameObject, true);
				else 
					save = Core.addToSaveable (currentTransform.gameObject);
			}
			save.Active = currentTransform.gameObject.activeInHierarchy;

			if (!Core.saveManager.prefabDictionary.ContainsKey (currentTransform.name) && currentTransform.childCount > 0) {
				assignSaveAbleObjectsToChildren (currentTransform);
			}
		}
	}

	public void markOnMap()
	{
		if (isSubLocation)
			return;

		MapElement element = GetComponent<MapElement>();
		if (element != null)
			Core.Map.showElement(element);
	}

	public void assignDifficulty()
	{
		for (int i = 0; i < Core.WorldGenerator.locationPresets.Count; i++) {
			if (name.Substring (0, name.Length - 5) == Core.WorldGenerator.locationPresets [i].name) { //5 representing the "_done" appended by LocationMarker
				difficulty = Core.WorldGenerator.locationPresets [i].difficulty;

				if (Core.WorldGenerator.locationPresets [i].markedOnMap)
					markOnMap ();

				return;
			}
		}
		for (int i = 0; i < Core.WorldGenerator.mustSpawnLocations.Count; i++) {
			if (name.Substring (0, name.Length - 5) == Core.WorldGenerator.mustSpawnLocations [i].name) { //5 representing the "_done" appended by LocationMarker
				difficulty = Core.WorldGenerator.mustSpawnLocations [i].difficulty;
				if (Core.WorldGenerator.mustSpawnLocations [i].markedOnMap)
					markOnMap ();

				return;
			}
		}
	}

	void assignInventoryItems()
	{
		if (Core.WorldGenerator != null) {
			for (int i = 0; i < Core.WorldGenerator.difficultyPresets.Count; i++)
			{
				if (difficulty == Core.WorldGenerator.difficultyPresets[i].difficulty)
				{
					difficultyPreset = Core.WorldGenerator.difficultyPresets[i];
					return;
				}
			}
		}
		if (Core.displayTestMessages)
		{
			Debug.LogError("No difficulty preset found for this location", gameObject);
		}
	}

	public void onFinishedPlacing () {
		
	}

	public void initialize ()
	{
		if (!initialized) {
			spawnCharacters ();
			initialized = true;
		}
	}

	void removeStuffFromVicinity()
	{
		Core.deactivateChildren(transform);
		if (GetComponent<Collider>() != null)
			Core.removeFromVicinity(transform.position, GetComponent<Collider>());
		Core.activateChildren(transform);
	}

	void OnActivated()
	{
		initialize();
		activateCharacters (true);

		Core.dreams.onActivatedLocation ();
		checkEnterEvents (); //We do the check here instead
	}

	void checkEnterEvents()
	{
		for (int i = 0; i < events.Count; i++) {
			if (events [i] != null) {
				Core.sendTriggerInfo (events [i].gameObject, EventTrigger.Type.onEnterLocation);
			}
		}
	}

	void checkExitEvents()
	{
		for (int i = 0; i < events.Count; i++) {
			if (events [i] != null) {
				Core.sendTriggerInfo (events [i].gameObject, EventTrigger.Type.onExitLocation);
			}
		}
	}

	public void activateCharacters(bool active)
	{
		for (int i = 0; i < charactersList.Count; i++)
		{
			if (charactersList[i] != null)
			{
				Character character = charactersList[i];
				if (character != null && !character.dummy)
				{
					SaveableObject save = character.GetComponent<SaveableObject>();
					if (save != null)
						save.Active = active;

					if (!active)
					{
						if ((character.behaviour == Character.Behaviour.chasingTarget && character.target == Core.Player._transform) || (character.inSightOrCloseToPlayer() && !Core.withinLocation(character.transform.position)))
						{
							//Character stays parented until he gets killed
							if (character.alive)
								character.transform.parent = null;
						}
						else
						{
							if (character.transform.parent != null)
							{
								//We should not do this on killed characters though, because that would break the dead animations
								character.isActive = false;
								character.gameObject.SetActive(false);

								if (!Core.withinLocation(character.transform.position))
								{
									character.returnToBaseLocation(true);
								}
							}
						}
					}
					else
					{
						if (character.alive)
						{
							//This is to make sure NPC doesn't get disabled before Inside is deactivated (and thus they AI) when the NPC "leaves". NPC prefab has to always be active then.
							if (!character.GetComponent<NPC> ())
								character.gameObject.SetActive (true);
							
							character.enableComponents(true);
							character.isActive = true;
							character.returnToCurrentWaypoint(false);
						}
					}
				}
			}
		}
	}

	public void activateChildren(bool active)
	{
		StopAllCoroutines ();
		StartCoroutine (activateOverTime (active));
	}

	void OnEnable()
	{
		if (activatingOverTime)
			StartCoroutine (activateOverTime (true));
	}

	public IEnumerator activateOverTime(bool active)
	{
		if (active)
			activatingOverTime = true;

		activateCharacters (false);

		yield return 0;
		yield return 0;

		int loadFrames = 0;

		if (Core.loadingGame || Core.dreams.dreamPrepared || Core.Player.endingSleep ||  Core.outsideLocations.returningToWorld || Core.Player.firstPlay || !Core.Player.alive) {
   			loadFrames = 1;

		}
		else
		{
			loadFrames = 30;
   		}

		if (isOutsideLocation) { //We know the player will never "re-enter" a outside location
			loadFrames = 1;
		}

		int numPerFrame = Math.DivRem(objects.Count, loadFrames, out int remainder);

		for (int i = 0; i < loadFrames; i++)
		{
			int numThisFrame = numPerFrame;
			if (i == loadFrames - 1)
				numThisFrame += remainder;

			for (int n = 0; n < numThisFrame; n++) {
				GameObject obj = objects[i * numPerFrame + n];
				if (obj != null)
				{
					obj.SetActive(active);
					SaveableObject save = obj.GetComponent<SaveableObject>();
					if (save != null)
						save.Active = active;
				}
			}

			yield return 0;
		}



		if (active)
		{
			finishedLoading = true;
			OnActivated();
		}
		else
		{
			finishedLoading = false;
		}
		activatingOverTime = false;
		yield break;
	}

	public void discoverMe(bool showPopup = true)
	{
		if (noDiscoverPopup)
			showPopup = false;

		string trueName = Core.getTrueLocationName (name);
		if (showPopup) {
			//This adds some performance issues/lag, we should figure out when a location is actually discovered (on start/enter etc)

			if (!Core.UI.journal.locationsDict.ContainsKey (trueName)) {
				Core.UI.journal.showJournalInfoPopup ("Location", "" + trueName + "");
				Core.UI.journal.locationsDict.Add (trueName, trueName);
			}
		}

		MapElement element = GetComponent<MapElement>();
		if (element != null)
			Core.Map.showElement(element);
	}

	public bool isDeactivatedObjects()
	{
		for (int i = 0; i < 5; i++) //Testing 5!
		{
			if (objects.Count > i && objects[i] != null && !objects[i].activeInHierarchy) {
				return true;
			}
		}
		return false;
	}

	public void enter(bool force = false)
	{
		if (force || (!isSubLocation && !entered)) //We have a force bool here because sometimes the player may enter a location from outside this game loop (eg. when touching the mustDiscoverTrigger)
		{
			entered = true;

			activateChildren(true);

			if (timeLeft.day == 0 && timeLeft.time == 0)
				return; //Don't do anything to the item timers
		}
	}

	public void leave(bool force = false)
	{
		if (force || (!isSubLocation && entered && Core.worldGenFinished() && (!Core.Player.firstPlay || isPrologueLocation)))
		{
			entered = false;
			if (!Core.loadingGame && !force) {
				checkExitEvents ();

				checkForItemsBroughtOutOfLocation ();

				timeLeft = Core.Controller.CurrentTimeAndDay;
			}

			activateChildren(false);
		}
	}
	//Items that may have been moved outisde of the location will still exist on the list
	//So we need to check manually when the player leaves the location to see if each item STILL within the location.
	void checkForItemsBroughtOutOfLocation ()
	{
		if (!Core.worldGenFinished ()) {
			return; //Tries to iterate over a list that is removed, Location is then left disabled
		}
		RaycastHit hit;
		for (int i = 0; i < itemsList.Count; i++) {

			Item currentItem = itemsList[i];

			if (currentItem != null) {
				Vector3 itemPos = currentItem.transform.position;
				Vector3 raycastPos = new Vector3 (itemPos.x, 100, itemPos.z);

				//Char layer is excluded just in case we are standing on a spawned character (because of some bug), that way the items will still be removed after leaving the location
				if (!Physics.Raycast (raycastPos, Vector3.down, out hit, 200, 71303168)) {
					currentItem.transform.parent = null;
					objects.Remove (currentItem.gameObject);
					itemsList.Remove (currentItem);
					i--;
				}
			}
		}
	}
	public void addCharacterCheckingOut (Character _character)
	{
		for (int i = charactersCheckingOut.Count -1; i >= 0; i--) {
			if (charactersCheckingOut [i] != null && charactersCheckingOut [i] == _character) {
				//We just return if the character is already checking out (just in case)
				return;
			}
		}

		charactersCheckingOut.Add (_character);
	}
	public void removeCharacterCheckingOut (Character _character)
	{
		charactersCheckingOut.Remove (_character);
	}

	public void spawnTrader ()
	{
		if (trader != null)
			return; //Exit if we've already done this

		Transform events = transform.Find ("Events");
		if (events != null) {
			Transform positionTransform = events.Find ("TraderPosition");
			if (positionTransform != null) {
				trader = Core.AddPrefab ("Characters/Wolf", positionTransform.position, Quaternion.Euler (90, 0, 0), characters.gameObject, true).transform;
			}
		}
	}

	public void spawnCharacters ()
	{
		for (int i = 0; i < spawnPoints.Count; i++) {
			if (spawnPoints[i] != null && spawnPoints[i].gameObject.activeInHierarchy)
				spawnPoints [i].spawnCharacter (this);
		}
		if (entered)
			activateCharacters (true);
	}

	public void deleteCharacters()
	{
		for (int i = 0; i < spawnPoints.Count; i++) {
			if (spawnPoints[i] != null)
				spawnPoints [i].destroyCharacter ();
		}
		initialized = false;
	}

	IEnumerator waitToStoreCharacters()
	{
		yield return new WaitForSeconds (0.1f);

		if (!createdCharactersList) {
			Character[] charactersArray = gameObject.GetComponentsInChildren<Character> ();
			for (int i = 0; i < charactersArray.Length; i++) {

				if (charactersArray [i] != null && !charactersArray [i].dummy) {
					if (!charactersList.Contains (charactersArray [i]))
						charactersList.Add (charactersArray [i]);
				}
			}
			createdCharactersList = true;
		}
	}

	void OnDrawGizmos()
	{
	}

	public Waypoint getRandomWaypoint(bool inside, bool outside)
	{
		List<Waypoint> waypointsList = new List<Waypoint>();

		if (inside) {
			for (int i = 0; i < waypointsInside.Count; i++) {
				waypointsList.Add (waypointsInside[i]);
			}
		}
		if (outside) {
			for (int i = 0; i < waypoints.Count; i++) {
				waypointsList.Add (waypoints[i]);
			}
		}
		return waypointsList [UnityEngine.Random.Range(0, waypointsList.Count)];
	}

	public List<GameObject> getObjects (GetObject gObject)
	{
		if (gObject.type == GetObject.Type.root) {
			return new List<GameObject> () { gameObject };
		} else if (gObject.type == GetObject.Type.character) {
			List<GameObject> charactersGO = new List<GameObject> ();

			if (gObject.bool1) {
				for (int i = 0; i < Core.CharacterSpawner.spawnedCharacters.Count; i++) {
					if (Core.CharacterSpawner.spawnedCharacters [i] != null) {
						charactersGO.Add (Core.CharacterSpawner.spawnedCharacters [i]);
					}
				}
			}

			for (int i = 0; i < charactersList.Count; i++) {
				if (charactersList [i] != null && !charactersList [i].GetComponent<NPC> ()) {
					charactersGO.Add (charactersList [i].gameObject);
				}
			}
			if (gObject.bool2) {
				for (int i = charactersGO.Count - 1; i >= 0; i--) {
					Character character = charactersGO [i].GetComponent<Character> ();
					if (character != null) {
						if (gObject.bool2 && !character.alive) {
							charactersGO.Remove (character.gameObject);
						}
						// Listed names keep only the characters that match one of them.
						if (gObject.strings.Count > 0 && !gObject.strings.Exists (s => s.ToLower () == character.name.ToLower ())) {
							charactersGO.Remove (character.gameObject);
						}
					}
				}
			}
			return charactersGO;
		} else if (gObject.type == GetObject.Type.window) {
			List<GameObject> windowsGO = new List<GameObject> ();

			for (int i = 0; i < windowsList.Count; i++) {
				if (windowsList [i] != null) {
					if ((gObject.bool1 && windowsList [i].barricaded) || (gObject.bool2 && !windowsList[i].barricaded)) {
						windowsGO.Add (windowsList [i].gameObject);
					}
				}
			}
			return windowsGO;
		} else if (gObject.type == GetObject.Type.door) {
			List<GameObject> doorsGO = new List<GameObject> ();

			for (int i = 0; i < doorsList.Count; i++) {
				if (doorsList [i] != null) {
					if ((gObject.bool1 && doorsList [i].opened) || (gObject.bool2 && !doorsList[i].opened)) {
						doorsGO.Add (doorsList [i].gameObject);
					}
				}
			}
			return doorsGO;

		} else if (gObject.type == GetObject.Type.waypoint) {
			List<Waypoint> waypointsList = new List<Waypoint> ();
			List<GameObject> waypointsGO = new List<GameObject> ();

			waypointsList.AddRange (waypoints);
			waypointsList.AddRange (waypointsInside);

			for (int i = 0; i < waypointsList.Count; i++) {
				if (waypointsList [i] != null) {
					if ((gObject.bool1 && waypointsList[i].inside) || (gObject.bool2 && !waypointsList[i].inside)) {
						if (string.IsNullOrEmpty (gObject.string1)) {
							if (string.IsNullOrEmpty (waypointsList [i].type)) {
								waypointsGO.Add (waypointsList [i].gameObject);
							}
						} else if (waypointsList [i].type == gObject.string1) {
							waypointsGO.Add (waypointsList [i].gameObject);
						}
					}
				}
			}
			return waypointsGO;
		}
		else if (gObject.type == GetObject.Type.item) {
			List<GameObject> itemsGO = new List<GameObject> ();
			for (int i = 0; i < itemsList.Count; i++) {
				if (itemsList [i] != null) {
					if ((gObject.bool1 && itemsList[i].isLight) || (gObject.bool2 && itemsList[i].hasInventory)) {
						itemsGO.Add (itemsList [i].gameObject);
					}
				}
			}
			return itemsGO;
		}
		return null;
	}

	//
	//Save & load functions
	//

	public class SaveState
	{
		//Save List< as List<IDableObjectSave> instead of SaveContainer<IdableObjectSave> because SC has to be updated manually
		public string music;
		public bool playerBase;
		public bool initialized;
		public bool entered;
		public bool isSubLocation;
		public bool isUnderground;
		public bool noDiscoverPopup;
		public string nightMushroomName;
		public Vector2 size;
		public TimeAndDay timeLeft;
		public int difficulty;
		public int playerSpawnID;
		public int nightGiftID;
		public int generatorID;
		public List<int> eventsIDs = new List<int>();
		public List<int> waypointsIDs = new List<int>();
		public List<int> waypointsInsideIDs = new List<int>();
		public List<int> spawnPointsIDs = new List<int>();
		public List<int> charactersCheckingOutIDs = new List<int>();
		public List<int> objectsIDs = new List<int>();
		public List<int> itemsIDs = new List<int>();
		public List<int> charactersIDs = new List<int>();

		public SaveState()
		{
		}

		public SaveState(Location location)
		{
			music = location.music;
			playerBase = location.playerBase;
			initialized = location.initialized;
			entered = location.entered;
			isSubLocation = location.isSubLocation;
			isUnderground = location.isUnderground;
			difficulty = location.difficulty;
			noDiscoverPopup = location.noDiscoverPopup;

			if (location.nightMushroom != null)
				nightMushroomName = location.nightMushroom.name;

			if (location.GetComponent<Collider>() != null)
				size = new Vector2 (location.GetComponent<Collider>().bounds.size.x, location.GetComponent<Collider>().bounds.size.z);
			timeLeft = location.timeLeft;
			playerSpawnID = Core.getIDFrom(location.playerSpawn);
			nightGiftID = Core.getIDFrom(location.nightGiftLocation);
			if (location.generator != null) {
				generatorID = Core.getIDFrom(location.generator.gameObject);
			}

			eventsIDs = Helpers.getIDsFrom<EventTriggers>(location.events);
			waypointsIDs = Helpers.getIDsFrom<Waypoint>(location.waypoints);
			waypointsInsideIDs = Helpers.getIDsFrom<Waypoint>(location.waypointsInside);
			spawnPointsIDs = Helpers.getIDsFrom<CharacterSpawnPoint>(location.spawnPoints);
			charactersCheckingOutIDs = Helpers.getIDsFrom<Character>(location.charactersCheckingOut);
			objectsIDs = Core.getIDsFrom(location.objects);
			itemsIDs = Helpers.getIDsFrom<Item>(location.itemsList);
			charactersIDs = Helpers.getIDsFrom<Character>(location.charactersList);
		}

		public void loadValues(Location location)
		{
			//All components/children that aren't included must be assigned or initialized in the Location Start() or otherwise!

			location.music = music;
			location.playerBase = playerBase;
			location.initialized = initialized;
			location.entered = entered;
			location.isSubLocation = isSubLocation;
			location.isUnderground = isUnderground;
			location.difficulty = difficulty;
			location.noDiscoverPopup = noDiscoverPopup;

			if (!string.IsNullOrEmpty (nightMushroomName))
				location.nightMushroom = Core.saveManager.getPrefab (nightMushroomName);

			location.timeLeft = timeLeft;
			location.playerSpawn = Core.getGOFromID(playerSpawnID);

			location.nightGiftLocation = Core.getGOFromID (nightGiftID);

			location.generator = Helpers.getComponentFromID<Generator>(generatorID);

			location.events = Helpers.getComponentsFromIDs<EventTriggers>(eventsIDs);
			location.waypoints = Helpers.getComponentsFromIDs<Waypoint>(waypointsIDs);
			location.waypointsInside = Helpers.getComponentsFromIDs<Waypoint>(waypointsInsideIDs);
			location.spawnPoints = Helpers.getComponentsFromIDs<CharacterSpawnPoint>(spawnPointsIDs);
			location.charactersCheckingOut = Helpers.getComponentsFromIDs<Character>(charactersCheckingOutIDs);
			location.objects = Core.getGOsFromID(objectsIDs);
			location.itemsList = Helpers.getComponentsFromIDs<Item>(itemsIDs);
			location.charactersList = Helpers.getComponentsFromIDs<Character>(charactersIDs);

			location.loadedFromSave = true; //We cannot do OnEnable's initialization stuff here, because we're looping over locations on load. That means all objects are not assigned in time.

			location.gameObject.layer = 22;
			location.gameObject.tag = "Location";
		}
	}

	[Serializable]
	public class LocationEvent
	{
		public string name;
		public List<EventTriggerRequirement> requirements;
		public List<GameEvents> gameEvents;
		public LocationEvent()
		{
			
		}
		public bool requirementsMet()
		{
			for (int i = 0; i < requirements.Count; i++) {
				if (!requirements [i].requirementsMet()) {
					return false;
				}
			}
			return true;
		}

		public void fire()
		{
			for (int i = 0; i < gameEvents.Count; i++) {
				gameEvents [i].fire ();
			}
		}
	}

	[Serializable]
	public class GetObject
	{
		public enum Type { character = 0, door = 100, window = 200, waypoint = 300, item = 400, root = 410}

		public Type type;
		public string string1;
		public bool bool1;
		public bool bool2;
		public bool getAll;
		public bool getClosest;

		public List<string> strings = new List<string>();

		public GetObject()
		{
			
		}

		public void returnObjects (List<GameObject> returnToList, Location _location, GameObject parent)
		{
			if (_location == null) {
				Debug.LogError ("No location for returnObjects!");
				return;
			}

			List<GameObject> objectsToReturn = _location.getObjects (this);
			if (objectsToReturn != null && objectsToReturn.Count > 0) {
				if (getAll) {
					returnToList.AddRange (objectsToReturn);
				} else {
					GameObject objectToReturn = null;
					if (getClosest) {
						objectToReturn = Core.getClosestFrom(objectsToReturn, parent.transform.position);
					} else {
						objectToReturn = objectsToReturn [UnityEngine.Random.Range (0, objectsToReturn.Count)];
					}

					if (objectToReturn != null)
						returnToList.Add (objectToReturn);
				}
			} else {
				Debug.LogError ("Invalid (or 0 returned) gameObjects for " + parent.name + ". Type " + type.ToString(), parent);
			}
		}
		public GameObject returnObject (Location _location, GameObject parent)
		{
			if (_location == null) {
				Debug.LogError ("No location for returnObject!");
				return null;
			}

			List<GameObject> objectsToReturn = _location.getObjects (this);
			if (objectsToReturn != null && objectsToReturn.Count > 0) {
				if (getClosest) {
					return Core.getClosestFrom (objectsToReturn, parent.transform.position);
				} else {
					return objectsToReturn [UnityEngine.Random.Range (0, objectsToReturn.Count)];
				}
			}
			Debug.LogError ("Invalid (or 0 returned) gameObjects for " + parent.name + ". Type: " + type.ToString(), parent);
			return null;
		}
		public Transform returnTransform (Location _location, GameObject parent)
		{
			GameObject gObject = returnObject (_location, parent);
			if (gObject != null) {
				return gObject.transform;
			}
			return null;
		}
	}

	[Serializable]
	public class GetState
	{
		public enum Type { doors = 100, windows = 200, lights = 300 }
		public Type type;
		public bool bool1;
		public bool bool2;
		public bool bool3;
		public int amount;
		public bool lowerThan;

		public GetState()
		{

		}

		public int getInt (Location _location)
		{
			if (_location == null) {
				return -1;
			}
			int returnValue = 0;
			if (type == Type.doors) {
				for (int i = 0; i < _location.doorsList.Count; i++) {
					Door door = _location.doorsList [i];
					if (door != null) {
						if (bool1 && door.barricaded) {
							returnValue++;
						}
						if (bool2 && !door.barricaded) {
							returnValue++;
						}
						if (bool3 && door.destroyed) {
							returnValue++;
						}
					}
				}
			}
			if (type == Type.windows) {
				for (int i = 0; i < _location.windowsList.Count; i++) {
					Window window = _location.windowsList [i];
					if (window != null) {
						if (bool1 && window.barricaded) {
							returnValue++;
						}
						if (bool2 && !window.barricaded) {
							returnValue++;
						}
					}
				}
			}

			if (type == Type.lights) {
				for (int i = 0; i < _location.itemsList.Count; i++) {
					Item item = _location.itemsList [i];
					if (item != null) {
						if (item.isLight && item.isOn && item.hasPower) { 
							returnValue++;
						}
					}
				}
			}
			return returnValue;
		}

		public bool getBool (Location _location)
		{
			if (lowerThan) {
				if (amount >= getInt (_location)) {
					return true;
				}
			} else {
				if (amount < getInt (_location)) {
					return true;
				}
			}
			return false;
		}
	}
}
