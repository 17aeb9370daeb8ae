using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Pathfinding;
using DG.Tweening;

/// <summary>
/// The game's hub on the object tagged "Core": static access to the scene's singletons (found on
/// first use, inactive ones too, and cached until destroyed), the state that outlives scene loads,
/// and the helpers every script shares. Starts the menu intro and watches the item menu.
/// </summary>
public class Core : MonoBehaviour
{
	public static int majorVersion = 4;
	public static int minorVersion = 0;
	public static int RCVersion = 0;
	public static int majorVersionCompatibility = 4;
	public static int minorVersionCompatibility = 0;
	public static int RCVersionCompatibility = 0;

	// configuration
	public static bool debugMode;
	public static bool debugKeys;
	public static bool displayTestMessages;
	public static bool randomGeneration = true;
	public static bool useViewCulling = true;
	public static bool dynamicUnloadTextures;
	public static bool startWithEmptyInventory;
	public static bool testingDream;
	public static bool verySmallWorld;
	public static bool initializedSteam;

	// state kept across scene loads
	public static bool mainMenu;
	public static bool loadingGame;
	public static bool loadedGame;
	public static bool coreStarted;
	public static bool forbidInputs;
	public static bool dontPlayIntroLogos;
	public static bool smallWorld;
	public static bool skipTutorial;
	public static bool HideUI;
	public static bool spawnCharactersAtNight;
	public static bool canDie;
	public static bool noStaminaDrain;
	public static bool chasedByForestSpirit;
	public static int time;
	public static GameProfile currentProfile;
	public static List<GameProfile> profiles;
	public static List<AmbientColor> AmbientColors;
	public static InvItemClass pickedUpItem;
	public static HelpMessage helpMessage;

	static Core()
	{
		firstLaunch();
	}

	static void firstLaunch()
	{
		mainMenu = true;
		forbidInputs = true;
		profiles = new List<GameProfile>();
		currentProfile = null;
		loadingGame = loadedGame = coreStarted = dontPlayIntroLogos = smallWorld = skipTutorial = HideUI = false;
		noStaminaDrain = chasedByForestSpirit = false;
		spawnCharactersAtNight = canDie = true;
		time = 0;
		AmbientColors = null;
		pickedUpItem = null;
		helpMessage = null;
	}

	public static bool fullscreen {
		get { return PlayerPrefs.GetInt("Fullscreen") == 1; }
	}

	#region references

	static T find<T>(ref T cached) where T : Component
	{
		if (cached == null)
			cached = Object.FindObjectOfType<T>(true);
		return cached;
	}

	static Inventory findInventory(ref Inventory cached, Inventory.InvType type)
	{
		if (cached == null) {
			foreach (Inventory inv in Object.FindObjectsOfType<Inventory>(true)) {
				if (inv.invType == type) {
					cached = inv;
					break;
				}
			}
		}
		return cached;
	}

	static GameObject holder(ref GameObject cached, string name)
	{
		if (cached == null) {
			cached = GameObject.Find(name);
			if (cached == null)
				cached = new GameObject(name);
		}
		return cached;
	}

	static Core _core;
	static UI _UI;
	static Controller _Controller;
	static Player _Player;
	static WorldGrid _WorldGrid;
	static WorldGenerator _WorldGenerator;
	static Inventory _Inventory, _Hotbar, _Crafting;
	static InventoryController _inventoryController;
	static InputScript _InputScript;
	static ItemMenu _ItemMenu;
	static ConstructionMenu _ConstructionMenu;
	static ConstructionPopup _ConstructionPopup;
	static CharacterSpawner _CharacterSpawner;
	static CamMain _CamMain;
	static Camera _CamUI;
	static SkillsMenu _SkillsMenu;
	static SkillPointsMenu _SkillPointsMenu;
	static SkillSlotsMenu _SkillSlotsMenu;
	static Skillbar _Skillbar;
	static Map _Map;
	static Lightning _Lightning;
	static Dreams _dreams;
	static Events _events;
	static Flags _flags;
	static Rain _rain;
	static NightScenarios _nightScenarios;
	static OutsideLocations _outsideLocations;
	static RandomNumberGenerator _randomNumberGenerator;
	static RandomWorldObjects _randomWorldObjects;
	static SaveManager _saveManager;
	static ItemsDatabase _itemDB;
	static JournalDatabase _journalDB;
	static GameObject _Locations, _WaypointsHolder;

	public static UI UI { get { return find(ref _UI); } }
	public static Controller Controller { get { return find(ref _Controller); } }
	public static Player Player { get { return find(ref _Player); } }
	public static WorldGrid WorldGrid { get { return find(ref _WorldGrid); } }
	public static WorldGenerator WorldGenerator { get { return find(ref _WorldGenerator); } }
	public static Inventory Inventory { get { return findInventory(ref _Inventory, Inventory.InvType.playerInv); } }
	public static Inventory Hotbar { get { return findInventory(ref _Hotbar, Inventory.InvType.hotbar); } }
	public static Inventory Crafting { get { return findInventory(ref _Crafting, Inventory.InvType.crafting); } }
	public static InventoryController inventoryController { get { return find(ref _inventoryController); } }
	public static InputScript InputScript { get { return find(ref _InputScript); } }
	public static ItemMenu ItemMenu { get { return find(ref _ItemMenu); } }
	public static ConstructionMenu ConstructionMenu { get { return find(ref _ConstructionMenu); } }
	public static ConstructionPopup ConstructionPopup { get { return find(ref _ConstructionPopup); } }
	public static CharacterSpawner CharacterSpawner { get { return find(ref _CharacterSpawner); } }
	public static CamMain CamMain { get { return find(ref _CamMain); } }
	public static SkillsMenu SkillsMenu { get { return find(ref _SkillsMenu); } }
	public static SkillPointsMenu SkillPointsMenu { get { return find(ref _SkillPointsMenu); } }
	public static SkillSlotsMenu SkillSlotsMenu { get { return find(ref _SkillSlotsMenu); } }
	public static Skillbar Skillbar { get { return find(ref _Skillbar); } }
	public static Map Map { get { return find(ref _Map); } }
	public static Lightning Lightning { get { return find(ref _Lightning); } }
	public static Dreams dreams { get { return find(ref _dreams); } }
	public static Events events { get { return find(ref _events); } }
	public static Flags flags { get { return find(ref _flags); } }
	public static Rain rain { get { return find(ref _rain); } }
	public static NightScenarios nightScenarios { get { return find(ref _nightScenarios); } }
	public static OutsideLocations outsideLocations { get { return find(ref _outsideLocations); } }
	public static RandomNumberGenerator randomNumberGenerator { get { return find(ref _randomNumberGenerator); } }
	public static RandomWorldObjects randomWorldObjects { get { return find(ref _randomWorldObjects); } }
	public static SaveManager saveManager { get { return find(ref _saveManager); } }
	public static ItemsDatabase itemDB { get { return find(ref _itemDB); } }
	public static JournalDatabase journalDB { get { return find(ref _journalDB); } }
	public static AstarPath Pathfinding { get { return AstarPath.active; } }
	public static Camera ambientCamera { get { return CamMain.AmbientCam; } }
	public static GameObject Locations { get { return holder(ref _Locations, "Locations"); } }
	public static GameObject WaypointsHolder { get { return holder(ref _WaypointsHolder, "WaypointsHolder"); } }

	/// <summary>The UI camera: the scene's camera named "CamUI".</summary>
	public static Camera CamUI {
		get {
			if (_CamUI == null) {
				foreach (Camera cam in Object.FindObjectsOfType<Camera>(true)) {
					if (cam.name == "CamUI")
						_CamUI = cam;
				}
			}
			return _CamUI;
		}
	}

	/// <summary>Keeps time that runs on while the game is paused.</summary>
	public static Core timeKeeper { get { return find(ref _core); } }
	public float deltaTime;
	float lastRealtime;

	public static UniqueObjects uniqueObjects = new UniqueObjects();
	public static ObjectPoolSpawner.Controller objectPoolSpawnerController = new ObjectPoolSpawner.Controller();

	/// <summary>Objects that game events name as targets, found by their unique name.</summary>
	public class UniqueObjects
	{
		public GameObject getObject(string name)
		{
			return GameObject.Find(name);
		}
	}

	#endregion

	#region start and per-frame

	void Awake()
	{
		itemDB.populateDict();
		itemDB.initializeItems();
		journalDB.populateDict();
		lastRealtime = Time.realtimeSinceStartup;
	}

	/// <summary>Start runs after every Awake of the scene, so SaveManager.Awake still saw coreStarted false.</summary>
	void Start()
	{
		coreStarted = true;
		// The first launch keeps the screen size it started with as the applied resolution, stores the
		// default language and volumes, and has the main menu offer the gamma box.
		if (!PlayerPrefs.HasKey("ScreenWidth")) {
			PlayerPrefs.SetInt("ScreenWidth", Screen.width);
			PlayerPrefs.SetInt("ScreenHeight", Screen.height);
			PlayerPrefs.SetString("LanguageCode", "EN");
			PlayerPrefs.SetFloat("MusicVolume", 1f);
			PlayerPrefs.SetFloat("SoundVolume", 1f);
			UI.mainMenu.firstStart = true;
		}
		// The stored volumes reach the mixer.
		Controller.fadeAudio(false, 0f, true);
		if (mainMenu)
			UI.StartCoroutine(UI.initBuild());
	}

	/// <summary>
	/// Measures unscaled frame time and closes an item menu whose target was destroyed or culled.
	/// </summary>
	void Update()
	{
		deltaTime = Time.realtimeSinceStartup - lastRealtime;
		lastRealtime = Time.realtimeSinceStartup;

		if (!mainMenu && Player != null && Player.inItemMenu && ItemMenu != null && !ItemMenu.closing && !ConstructionMenu.open) {
			if (ItemMenu.selectedObject == null || !ItemMenu.selectedObject.gameObject.activeInHierarchy) {
				ItemMenu.close();
				Player.deselectObject(false);
			}
		}
	}

	#endregion

	#region game flow

	public static bool isDay()
	{
		return Controller.CurrentTime >= Controller.dayTime && Controller.CurrentTime < Controller.nightTime;
	}

	public static bool worldGenFinished()
	{
		return WorldGenerator == null || WorldGenerator.finished;
	}

	/// <summary>Stops game time; unless on, the world's sounds are muted until unpause.</summary>
	public static void pause(bool on = true, float timeScale = 0f)
	{
		Time.timeScale = timeScale;
		if (!on)
			Controller.fadeNonPlayerAudio(true, 0f);
	}

	public static void unpause()
	{
		Time.timeScale = 1f;
		Controller.fadeNonPlayerAudio(false, 0f);
	}

	public static void pauseSwitch()
	{
		if (Time.timeScale == 0f)
			unpause();
		else
			pause();
	}

	public static void pauseEditor()
	{
		Debug.Break();
	}

	/// <summary>The main menu doubles as the in-game pause menu.</summary>
	public static void showHidePauseMenu()
	{
		if (UI.mainMenu.gameObject.activeSelf) {
			UI.mainMenu.close();
			unpause();
		} else {
			UI.mainMenu.open();
			UI.mainMenu.goToMenu0();
			pause();
		}
	}

	public static void forbidInputsFor(float seconds)
	{
		Controller.forbidInputs(seconds);
	}

	public static void quitGame()
	{
		Application.Quit();
	}

	/// <summary>In fullscreen the cursor is kept inside the game window.</summary>
	public static void refreshCursorLock()
	{
		UnityEngine.Cursor.lockState = fullscreen ? CursorLockMode.Confined : CursorLockMode.None;
	}

	public static void hideGameCursor()
	{
		UI.cursor.gameObject.SetActive(false);
	}

	public static void showGameCursor()
	{
		UI.cursor.gameObject.SetActive(true);
	}

	/// <summary>A new game starts every NPC's dialogues from the beginning.</summary>
	public static void resetDialogues()
	{
		foreach (CharacterDialogue dialogue in Object.FindObjectsOfType<CharacterDialogue>(true)) {
			for (int i = 0; i < dialogue.dialogues.Count; i++)
				dialogue.dialogues[i].alreadyShown = false;
		}
	}

	/// <summary>Hides everything, so the following refreshPosition shows only what is near the player.</summary>
	public static void cullStuff()
	{
		if (useViewCulling)
			WorldGrid.leaveAll();
	}

	#endregion

	#region prefabs and pools

	/// <summary>
	/// Instantiates a prefab from Resources/prefabs/ named like it. Without useActivate pos and rot
	/// are local to the parent, with it they are world values. Null when the path does not load.
	/// </summary>
	public static GameObject AddPrefab(string path, Vector3 pos, Quaternion rot, GameObject parent = null, bool useActivate = false)
	{
		return AddPrefab(Resources.Load("prefabs/" + path, typeof(GameObject)), pos, rot, parent, useActivate);
	}

	public static GameObject AddPrefab(Object prefab, Vector3 pos, Quaternion rot, GameObject parent = null, bool useActivate = false)
	{
		if (prefab == null)
			return null;
		if (parent != null && !useActivate) {
			pos = parent.transform.TransformPoint(pos);
			rot = parent.transform.rotation * rot;
		}
		GameObject go = (GameObject)Object.Instantiate(prefab, pos, rot);
		go.name = prefab.name;
		if (parent != null)
			go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>Spawns from a PoolManager pool; with local set, pos and rot are local to the parent.</summary>
	public static Transform AddPooledPrefab(string pool, string name, Vector3 pos, Quaternion rot, Transform parent = null, bool local = false)
	{
		SpawnPool spawnPool = PoolManager.Pools[pool];
		Transform t = spawnPool.Spawn(spawnPool.prefabs[name], pos, rot, parent);
		if (local) {
			t.localPosition = pos;
			t.localRotation = rot;
		}
		return t;
	}

	/// <summary>Spawns from whichever pool holds the prefab; null if none does.</summary>
	public static Transform AddPooledPrefab(string name, Vector3 pos, Quaternion rot)
	{
		foreach (KeyValuePair<string, SpawnPool> pool in PoolManager.Pools) {
			if (pool.Value.prefabs.ContainsKey(name))
				return pool.Value.Spawn(pool.Value.prefabs[name], pos, rot);
		}
		return null;
	}

	/// <summary>Despawns a pooled object; anything not from a pool (AddPrefab's) is destroyed.</summary>
	public static void RemovePooledPrefab(Transform t)
	{
		foreach (KeyValuePair<string, SpawnPool> pool in PoolManager.Pools) {
			if (pool.Value.IsSpawned(t)) {
				pool.Value.Despawn(t);
				return;
			}
		}
		Object.Destroy(t.gameObject);
	}

	public static void RemovePooledPrefab(string pool, Transform t)
	{
		RemovePooledPrefab(t);
	}

	public static void activateChildren(Transform t)
	{
		foreach (Transform child in t)
			child.gameObject.SetActive(true);
	}

	public static void deactivateChildren(Transform t)
	{
		foreach (Transform child in t)
			child.gameObject.SetActive(false);
	}

	public static void stopAllParticlesInChildren(Transform t)
	{
		foreach (ParticleSystem ps in t.GetComponentsInChildren<ParticleSystem>())
			ps.Stop();
	}

	#endregion

	#region saving and ids

	/// <summary>
	/// Makes the object saveable; assignId gives it a fresh unique id now instead of at the next save.
	/// </summary>
	public static SaveableObject addToSaveable(GameObject go, bool dynamic = false, bool assignId = false)
	{
		SaveableObject so = go.GetComponent<SaveableObject>();
		if (so == null)
			so = go.AddComponent<SaveableObject>();
		so.Dynamic = dynamic;
		so.init();
		if (assignId)
			so.assignUniqueId();
		return so;
	}

	public static int getIDFrom(GameObject go)
	{
		if (go == null)
			return -1;
		SaveableObject so = go.GetComponent<SaveableObject>();
		return so != null ? so.uniqueId : -1;
	}

	public static int getIDFrom(Transform t)
	{
		return t == null ? -1 : getIDFrom(t.gameObject);
	}

	public static List<int> getIDsFrom(List<GameObject> gos)
	{
		List<int> ids = new List<int>();
		for (int i = 0; i < gos.Count; i++) {
			int id = getIDFrom(gos[i]);
			if (id != -1)
				ids.Add(id);
		}
		return ids;
	}

	public static List<int> getIDsFrom(List<Transform> transforms)
	{
		return Helpers.getIDsFrom(transforms);
	}

	public static Transform getTransformFromID(int id)
	{
		Transform t;
		if (id != -1 && saveManager.uniqueIdDict.TryGetValue(id, out t))
			return t;
		return null;
	}

	public static GameObject getGOFromID(int id)
	{
		Transform t = getTransformFromID(id);
		return t != null ? t.gameObject : null;
	}

	public static List<Transform> getTransformsFromID(List<int> ids)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < ids.Count; i++) {
			Transform t = getTransformFromID(ids[i]);
			if (t != null)
				list.Add(t);
		}
		return list;
	}

	public static List<GameObject> getGOsFromID(List<int> ids)
	{
		List<GameObject> list = new List<GameObject>();
		foreach (Transform t in getTransformsFromID(ids))
			list.Add(t.gameObject);
		return list;
	}

	#endregion

	#region messages, events and tweens

	public static void sendTriggerInfo(GameObject go, EventTrigger.Type type, bool force = false)
	{
		EventTriggers triggers = go.GetComponent<EventTriggers>();
		if (triggers != null)
			triggers.fireEventTrigger(type, "", force);
	}

	public static void sendTriggerInfo(GameObject go, EventTrigger.Type type, string value)
	{
		EventTriggers triggers = go.GetComponent<EventTriggers>();
		if (triggers != null)
			triggers.fireEventTrigger(type, value);
	}

	/// <summary>
	/// Speech bubble following target; a character keeps it among its attachedGameObjects, and the
	/// player carries its own bubbles.
	/// </summary>
	public static CharacterMessage displayMessage(string text, Transform target, float scale = 1f)
	{
		bool playerMessage = target.GetComponent<Player>() != null;
		GameObject go = AddPrefab("UI/CharacterMessage", target.position, Quaternion.Euler(90f, 0f, 0f), playerMessage ? target.gameObject : null, true);
		go.transform.localScale *= scale;
		CharacterMessage message = go.GetComponent<CharacterMessage>();
		message.playerMessage = playerMessage;
		message.parentTransform = target;
		go.transform.position = target.position + message.offset;
		message.textMesh.text = text;
		message.textMesh.Commit();
		message.initialize();
		CharBase character = target.GetComponent<CharBase>();
		if (character != null)
			character.attachedGameObjects.Add(go);
		return message;
	}

	public static HelpMessage displayHelpMessage(string text)
	{
		if (helpMessage != null)
			helpMessage.hide();
		helpMessage = AddPrefab("UI/HelpMessage", Vector3.zero, Quaternion.Euler(90f, 0f, 0f), UI.gameObject).GetComponent<HelpMessage>();
		helpMessage.textMesh.text = text;
		helpMessage.textMesh.Commit();
		return helpMessage;
	}

	/// <summary>
	/// Tweens the colour (or, with alpha not negative, only the alpha) of the tk2d sprites and
	/// texts on go, or also under it. Independent fades also run while the game is paused. A
	/// missing object (a prefab that did not load) has nothing to fade.
	/// </summary>
	static void tweenColors(GameObject go, bool children, Color color, float alpha, float duration, bool independent)
	{
		if (go == null)
			return;
		foreach (tk2dBaseSprite sprite in children ? go.GetComponentsInChildren<tk2dBaseSprite>() : go.GetComponents<tk2dBaseSprite>()) {
			tk2dBaseSprite s = sprite;
			Color dest = alpha < 0f ? color : new Color(s.color.r, s.color.g, s.color.b, alpha);
			DOTween.To(() => s.color, x => s.color = x, dest, duration).SetUpdate(independent);
		}
		foreach (tk2dTextMesh text in children ? go.GetComponentsInChildren<tk2dTextMesh>() : go.GetComponents<tk2dTextMesh>()) {
			tk2dTextMesh t = text;
			Color dest = alpha < 0f ? color : new Color(t.color.r, t.color.g, t.color.b, alpha);
			DOTween.To(() => t.color, x => t.color = x, dest, duration).SetUpdate(independent);
		}
	}

	public static void tweenColor(GameObject go, Color color, float duration)
	{
		tweenColors(go, false, color, -1f, duration, true);
	}

	public static void tweenColorInChildren(GameObject go, Color color, float duration)
	{
		tweenColors(go, true, color, -1f, duration, true);
	}

	public static void tweenAlpha(GameObject go, float alpha, float duration, bool independent = true)
	{
		tweenColors(go, false, new Color(), alpha, duration, independent);
	}

	public static void tweenAlphaInChildren(GameObject go, float alpha, float duration, bool independent = true)
	{
		tweenColors(go, true, new Color(), alpha, duration, independent);
	}

	#endregion

	#region positions

	/// <summary>Ground-plane distance: y only orders the draw layers.</summary>
	public static float trueDistance(Vector3 a, Vector3 b)
	{
		return Vector2.Distance(toVector2(a), toVector2(b));
	}

	public static float trueDistance(Transform a, Transform b)
	{
		return trueDistance(a.position, b.position);
	}

	public static Vector2 toVector2(Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 toVector3(Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}

	/// <summary>Height of a draw layer; randomize jitters within the layer so overlapping decals do not fight.</summary>
	public static float getYpos(PosType type, bool randomize = false)
	{
		float y = 0f;
		switch (type) {
			case PosType.CenterOfTerrain: y = -10f; break;
			case PosType.normalDown1: y = -1f; break;
			case PosType.normalDown2: y = -2f; break;
			case PosType.decal1: y = -5f; break;
			case PosType.decal2: y = -6f; break;
		}
		if (randomize)
			y += Random.Range(-0.4f, 0.4f);
		return y;
	}

	public static Vector3 getYPos(Vector3 pos, PosType type, bool randomize = false)
	{
		return new Vector3(pos.x, getYpos(type, randomize), pos.z);
	}

	static Vector3 onPlane(Camera cam, float y)
	{
		Ray ray = cam.ScreenPointToRay(Input.mousePosition);
		return ray.origin + ray.direction * ((y - ray.origin.y) / ray.direction.y);
	}

	/// <summary>The mouse on the UI plane at height y, seen through the UI camera.</summary>
	public static Vector3 mousePosition(float y)
	{
		return onPlane(CamUI, y);
	}

	/// <summary>The mouse relative to the UI root, where inventory windows are placed.</summary>
	public static Vector3 mousePosition()
	{
		return mousePosition(UI.transform.position.y) - UI.transform.position;
	}

	public static Vector3 mouseWorldPosition()
	{
		return onPlane(CamMain.GetComponent<Camera>(), 0f);
	}

	public static Vector2 RandomOnUnitCircle2(float radius)
	{
		float angle = Random.Range(0f, 2f * Mathf.PI);
		return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
	}

	/// <summary>A point at radius around the origin at height y; inside picks any point within the circle.</summary>
	public static Vector3 RandomOnUnitCircle3(float radius, float y = 0f, bool inside = false)
	{
		Vector2 p = RandomOnUnitCircle2(inside ? Random.Range(0f, radius) : radius);
		return new Vector3(p.x, y, p.y);
	}

	/// <summary>A point between minDist and maxDist from centre; walkable snaps it to the path graph.</summary>
	public static Vector3 randomPosAround(Vector3 centre, float minDist, float maxDist, bool walkable = false)
	{
		Vector3 pos = centre + toVector3(RandomOnUnitCircle2(Random.Range(minDist, maxDist)));
		return walkable ? getWalkablePointAround(pos) : pos;
	}

	public static int getRandomHalfRotation()
	{
		return Random.Range(0, 4) * 90;
	}

	public static Vector2 rotatePoint(Vector2 point, Vector2 pivot, float degrees)
	{
		float rad = degrees * Mathf.Deg2Rad;
		float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
		Vector2 d = point - pivot;
		return pivot + new Vector2(d.x * cos - d.y * sin, d.x * sin + d.y * cos);
	}

	public static Vector3 getDirectionOffset(DirectionDescription direction)
	{
		float d = 0.7071068f;
		switch (direction) {
			case DirectionDescription.north: return new Vector3(0f, 0f, 1f);
			case DirectionDescription.northEast: return new Vector3(d, 0f, d);
			case DirectionDescription.east: return new Vector3(1f, 0f, 0f);
			case DirectionDescription.southEast: return new Vector3(d, 0f, -d);
			case DirectionDescription.south: return new Vector3(0f, 0f, -1f);
			case DirectionDescription.southWest: return new Vector3(-d, 0f, -d);
			case DirectionDescription.west: return new Vector3(-1f, 0f, 0f);
			default: return new Vector3(-d, 0f, d);
		}
	}

	public static int lowestFloatIndex(float[] values)
	{
		int index = 0;
		for (int i = 1; i < values.Length; i++) {
			if (values[i] < values[index])
				index = i;
		}
		return index;
	}

	public static GameObject getClosestFrom(List<GameObject> list, Vector3 pos)
	{
		if (list.Count == 0)
			return null;
		GameObject closest = null;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < list.Count; i++) {
			if (list[i] != null) {
				float distance = trueDistance(pos, list[i].transform.position);
				if (distance < closestDistance) {
					closest = list[i];
					closestDistance = distance;
				}
			}
		}
		return closest;
	}

	/// <summary>The name a location goes by in grids, journal and texts: without "_done" or "(Clone)".</summary>
	public static string getTrueLocationName(string objectName)
	{
		return objectName.Replace("(Clone)", "").Replace("_done", "");
	}

	public static Vector3 getPointWithinBounds(Collider area, float margin)
	{
		Bounds b = area.bounds;
		return new Vector3(Random.Range(b.min.x + margin, b.max.x - margin), 0f, Random.Range(b.min.z + margin, b.max.z - margin));
	}

	/// <summary>Like getPointWithinBounds, but clear of walls and locations (the last try is kept).</summary>
	public static Vector3 getFreePointWithinBounds(Collider area, float margin)
	{
		Vector3 pos = getPointWithinBounds(area, margin);
		for (int i = 0; i < 10 && (!canSpawnHere(pos) || withinLocation(pos)); i++)
			pos = getPointWithinBounds(area, margin);
		return pos;
	}

	static bool within(Collider area, Vector3 pos)
	{
		Bounds b = area.bounds;
		return pos.x >= b.min.x && pos.x <= b.max.x && pos.z >= b.min.z && pos.z <= b.max.z;
	}

	/// <summary>Nothing solid (layers 0 and 15) stands at this spot.</summary>
	public static bool canSpawnHere(Vector3 pos)
	{
		return !Physics.Raycast(new Ray(new Vector3(pos.x, 1000f, pos.z), Vector3.down), 1500f, 32769);
	}

	public static bool withinLocation(Vector3 pos)
	{
		IList<Location> locations = WorldGenerator != null ? (IList<Location>)WorldGenerator.locations : Object.FindObjectsOfType<Location>();
		for (int i = 0; i < locations.Count; i++) {
			if (locations[i] != null && locations[i].GetComponent<Collider>() != null && within(locations[i].GetComponent<Collider>(), pos))
				return true;
		}
		return false;
	}

	public static bool withinWorldBounds(Vector3 pos)
	{
		if (WorldGenerator == null)
			return true;
		for (int i = 0; i < WorldGenerator.worldChunks.Count; i++) {
			if (WorldGenerator.worldChunks[i] != null && within(WorldGenerator.worldChunks[i].GetComponent<Collider>(), pos))
				return true;
		}
		return false;
	}

	public static bool canSee(Transform from, Transform to)
	{
		Vector3 d = to.position - from.position;
		return !Physics.Raycast(new Ray(from.position, d), d.magnitude, 32769);
	}

	/// <summary>
	/// Removes the culled world objects (trees, scenery) standing in the area; locations and
	/// characters stay.
	/// </summary>
	public static void removeFromVicinity(Vector3 pos, Collider area)
	{
		foreach (Collider hit in Physics.OverlapSphere(pos, area.bounds.extents.magnitude, -1)) {
			if (hit.GetComponent<CullableObject>() != null && within(area, hit.transform.position)
				&& hit.GetComponent<Location>() == null && hit.GetComponent<CharBase>() == null)
				Object.Destroy(hit.gameObject);
		}
	}

	public static Vector3 getWalkablePointAround(Vector3 pos)
	{
		return AstarPath.active.GetNearest(pos, NNConstraint.Default).position;
	}

	/// <summary>Tags the path nodes within range nodes of pos (tag 5 barricaded door, 4 destroyed barricade).</summary>
	public static void setNodesTagAround(List<GraphNode> nodes, Vector3 pos, int range, int tag)
	{
		foreach (NavGraph graph in AstarPath.active.graphs) {
			GridGraph grid = graph as GridGraph;
			if (grid == null)
				continue;
			float size = (2 * range + 1) * grid.nodeSize;
			foreach (GraphNode node in grid.GetNodesInArea(new Bounds(pos, new Vector3(size, 1f, size)))) {
				node.Tag = (uint)tag;
				nodes.Add(node);
			}
		}
	}

	#endregion
}
