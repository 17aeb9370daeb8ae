/*
 * Builds every scene's objects in code, choosing by the scene name and the additive flag. An
 * additive load makes one location root and nothing else. Any other load makes Core with its
 * Controller, the SaveManager, input, the cameras and the UI. A world scene also gets the prefab
 * registry, the player's HUD and the world objects. All screen placement goes through w and h,
 * with the UI camera mapping a screen pixel (x, y) to a world point (x, z), so most positions are
 * screen pixels relative to the UI root.
 */
using System.Reflection;
using UnityEngine;
using PathologicalGames;

/// <summary>
/// Composes the game's scenes in code when the engine loads them (there are no scene files): the
/// world scenes, the menu scene (any other name), and location scenes loaded additively. The
/// object tagged "Core" comes first, so Core's Awake runs before the others.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Both read Screen each time they are used, so layouts take the resolution of the moment they
	/// are built; a later resize does not move anything already placed.
	/// </summary>
	static float w { get { return Screen.width; } }
	static float h { get { return Screen.height; } }

	/// <summary>
	/// The additive flag decides before the name does, so a location loaded additively never gets a
	/// Core, cameras or UI of its own.
	/// </summary>
	public static void build(string name, bool additive)
	{
		if (additive) {
			buildLocation(name);
			return;
		}
		// A world is the one fixed name or any name ending "_randomWorld", so "abc_randomWorld"
		// builds the full world and any other name builds only the menu scene.
		bool world = name == "nowySwiat_zborderami_2" || name.EndsWith("_randomWorld");
		buildCore(world);
		SaveManager saveManager = obj("SaveManager").AddComponent<SaveManager>();
		// The prefab registry: a saved object named like a prefab is rebuilt from Resources/prefabs/<path>.
		if (world) {
			// Each prefab adds one entry to each list, so the two lists stay index-aligned; a
			// prefab "X" in Trees gives name "X" at index i and path "Trees/X" at the same i.
			// Folders are walked in this order, so a name found in two folders appears twice.
			foreach (string folder in new[] { "Characters", "Events", "Ground", "Objects", "Roads", "Traps", "Trees", "Waypoints" })
				foreach (Object prefab in Resources.LoadAll("prefabs/" + folder, typeof(GameObject))) {
					saveManager.prefabNames.Add(prefab.name);
					saveManager.prefabPaths.Add(folder + "/" + prefab.name);
				}
			// WorldChunk sits at the Resources/prefabs root, so its path has no folder; adding to
			// both lists keeps them aligned.
			saveManager.prefabNames.Add("WorldChunk");
			saveManager.prefabPaths.Add("WorldChunk");
		}
		saveManager.currentUniqueID = 1;  // id 0 reads as "none" (SaveableObject, Helpers)
		obj("InputScript").AddComponent<InputScript>();
		buildCameras(world);
		buildUI(world);
		if (world)
			buildWorld();
	}

	#region helpers

	/// <summary>
	/// A GameObject created inactive keeps the Awake of components added later waiting until it is
	/// first activated. SetParent with false keeps the local transform at identity, so a new child
	/// starts at its parent's origin.
	/// </summary>
	static GameObject obj(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (!active)
			go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// Positions lie in the UI plane: x is screen x, z is screen y, and y stays 0. A null parent
	/// goes to the Transform overload, since a bool third argument does not convert to float.
	/// </summary>
	static GameObject obj(string name, GameObject parent, float x = 0f, float z = 0f, bool active = true)
	{
		GameObject go = obj(name, parent.transform, active);
		go.transform.localPosition = new Vector3(x, 0f, z);
		return go;
	}

	/// <summary>
	/// The content defaults to empty; button passes the object's name as the content.
	/// </summary>
	static tk2dTextMesh text(string name, GameObject parent, string content = "", float x = 0f, float z = 0f, bool active = true)
	{
		tk2dTextMesh mesh = obj(name, parent, x, z, active).AddComponent<tk2dTextMesh>();
		mesh.text = content;
		return mesh;
	}

	static tk2dSprite sprite(string name, GameObject parent, Color color, bool active = true)
	{
		tk2dSprite s = obj(name, parent, 0f, 0f, active).AddComponent<tk2dSprite>();
		s.color = color;
		return s;
	}

	/// <summary>A clickable text: what Button.Update raycasts from the UI camera.</summary>
	static GameObject button(string name, GameObject parent, string function, float x = 0f, float z = 0f, bool active = true)
	{
		// The text shows the button's own name, and the box is 200 by 30 in the plane the UI
		// camera sees, 1 unit thick along its view axis.
		GameObject go = text(name, parent, name, x, z, active).gameObject;
		go.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 30f);
		// Only the method name is stored here; the clickable part is the collider added above.
		go.AddComponent<Button>().function = function;
		return go;
	}

	/// <summary>
	/// OptionsSlider takes its width from this collider's bounds, so the knob moves over 200 units:
	/// Magnitude 0.75 puts it at (0.75 - 0.5) × 200 = 50. The empty default key means the value is
	/// not written to PlayerPrefs as it moves.
	/// </summary>
	static OptionsSlider slider(string name, GameObject parent, float z, string playerPrefsKey = "")
	{
		GameObject go = obj(name, parent, 0f, z);
		go.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 20f);
		OptionsSlider s = go.AddComponent<OptionsSlider>();
		// The knob starts at the slider's centre, Magnitude 0.5, until a value is set.
		s.button = obj("Button", go).transform;
		s.playerPrefsKey = playerPrefsKey;
		return s;
	}

	static GameObject instance(string path, Transform parent)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load(path, typeof(GameObject)));
		// With a null parent, as for the WorldGenerator, the instance stays at the scene root with
		// the prefab's own transform.
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>Sets a [SerializeField] private field, as a scene file would.</summary>
	static void serialized(object target, string field, object value)
	{
		// GetField with these flags finds only private fields declared on the target's own type,
		// not those of a base class; a name that does not match gives null, and the chained
		// SetValue then throws and stops the build.
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	#endregion

	/// <summary>
	/// A location scene is level content: a root named like the scene with its Location, an area
	/// (the size of its preset's path graph, when Resources/LocationPresets has one), its player
	/// spawn and, with a preset, a road connector.
	/// </summary>
	static void buildLocation(string name)
	{
		// The root must carry exactly the scene's name: OutsideLocations finds it with
		// GameObject.Find under that name and renames it afterwards.
		GameObject go = obj(name);
		go.layer = 22;
		go.tag = "Location";
		BoxCollider area = go.AddComponent<BoxCollider>();
		// This 1000 by 1000 area stays when there is no preset or its path graph size is zero.
		area.size = new Vector3(1000f, 10f, 1000f);
		GameObject presetGO = Resources.Load("LocationPresets/" + name, typeof(GameObject)) as GameObject;
		LocationPreset preset = presetGO != null ? presetGO.GetComponent<LocationPreset>() : null;
		// With a graph of 20 by 30 nodes and no override, nodes are 40 units, giving an area of
		// 800 by 1200 around the preset's centre.
		if (preset != null && preset.pathfindingPreset.size != Vector2.zero) {
			float nodeSize = preset.pathfindingPreset.nodeSizeOverride != 0f ? preset.pathfindingPreset.nodeSizeOverride : 40f;
			area.size = new Vector3(preset.pathfindingPreset.size.x * nodeSize, 10f, preset.pathfindingPreset.size.y * nodeSize);
			area.center = preset.center;
		}
		Location location = go.AddComponent<Location>();
		// Only x and z come from the preset; the spawn's height stays 0 under the root.
		location.playerSpawn = obj("PlayerSpawn", go, preset != null ? preset.playerSpawnPosition.x : 0f, preset != null ? preset.playerSpawnPosition.z : 0f);
		// A respawn tent's spawn is where the player wakes after death.
		location.playerSpawn.AddComponent<PlayerSpawn>().isRandomRespawn = name == "gridObj_tent_respawn_01";
		// Where the night-survival gift appears at dawn: beside the player spawn.
		location.nightGiftLocation = obj("NightGiftLocation", go, location.playerSpawn.transform.localPosition.x + 100f, location.playerSpawn.transform.localPosition.z);
		// Forest roads run between the preset locations' connectors: one on the area's near edge.
		if (preset != null) {
			// The connector sits on the area's low-z edge: with centre z 0 and size z 1200 it
			// lands at z -600, under a RoadConnectors holder at the root's origin.
			GameObject connector = obj("RoadConnector", obj("RoadConnectors", go), area.center.x, area.center.z - area.size.z / 2f);
			connector.tag = "RoadConnector";
			connector.AddComponent<Seeker>();
			connector.AddComponent<RoadConnector>();
		}
	}

	static void buildCore(bool world)
	{
		// This object is created before any other in the scene, and Core and Controller are its
		// first components.
		GameObject core = obj("Core");
		core.tag = "Core";
		core.AddComponent<Core>();
		Controller controller = core.AddComponent<Controller>();
		// The Controller's private switches are set only for a world; in the menu scene they keep
		// their declared defaults. The clock starts at 360, in the same minute count that
		// RandomEvent wraps at 1440.
		if (world) {
			serialized(controller, "doUpdateTime", true);
			serialized(controller, "playMusic", true);
			serialized(controller, "currentTime", 360);
			// The world's music: the playlist toggleMusic plays, and the night track with its layers (_1, _2, _3).
			AudioController.Instance.musicPlaylist = new string[] { "music_world_01", "music_world_02" };
			controller.musicTrack = "music_night";
		}
		// The two databases are prefab instances, so their contents come from the prefabs'
		// serialized data.
		instance("ItemsDatabase", core.transform);
		instance("JournalDatabase", core.transform);
		GameObject scripts = obj("Scripts", core.transform);
		// Rain and Events exist in every full scene; everything below is world-only.
		scripts.AddComponent<Rain>();
		scripts.AddComponent<Events>();
		if (world) {
			// Instanced from a prefab, so the scenario lists and presets come from its serialized
			// data, not from this code.
			instance("NightScenarios", scripts.transform);
			scripts.AddComponent<OutsideLocations>();
			Dreams dreams = scripts.AddComponent<Dreams>();
			// Every GameObject under DreamPresets is added; one without a DreamPreset adds null to
			// the list.
			foreach (Object preset in Resources.LoadAll("DreamPresets", typeof(GameObject)))
				dreams.presetList.Add(((GameObject)preset).GetComponent<DreamPreset>());
			instance("RandomNumberGenerator", scripts.transform);
			scripts.AddComponent<RandomWorldObjects>();
			scripts.AddComponent<CharacterSpawner>().spawnInterval = 2f;
			Flags flags = scripts.AddComponent<Flags>();
			// The flags database is a separate instance parented under Scripts, and Flags holds a
			// reference to its component.
			flags.database = instance("WorldFlagsDatabase", scripts.transform).GetComponent<WorldFlagsDatabase>();
		}
	}

	static Camera camera(string name, Transform parent)
	{
		return obj(name, parent).AddComponent<Camera>();
	}

	static void buildCameras(bool world)
	{
		GameObject camMainGO = obj("CamMain");
		// Like the UI camera, one world unit a pixel: the game's distances are in screen pixels.
		camMainGO.AddComponent<Camera>().orthographicSize = h / 2f;
		CamMain camMain = camMainGO.AddComponent<CamMain>();
		camMain.FOVCam = camera("FOVCam", camMainGO.transform);
		// These five cameras are children at CamMain's own position and rotation, since obj
		// parents them at the local origin.
		camMain.AmbientCam = camera("AmbientCam", camMainGO.transform);
		// The flat grey ambient (CamMain.setEditorColors): LightMask fades up to its red.
		camMain.AmbientCam.backgroundColor = new Color(0.7f, 0.7f, 0.7f, 0.8f);
		camMain.LightCam = camera("LightCam", camMainGO.transform);
		camMain.LightningCam = camera("LightningCam", camMainGO.transform);
		camMain.TopMaskCam = camera("TopMaskCam", camMainGO.transform);
		if (world) {
			// The world gets the image effects; motion blur and contrast stretch start switched
			// off.
			camMainGO.AddComponent<MotionBlur>().enabled = false;
			camMainGO.AddComponent<AmplifyColorEffect>();
			camMainGO.AddComponent<ContrastStretchEffect>().enabled = false;
			camMain.LightningCam.gameObject.AddComponent<Lightning>();
		}

		// The UI camera looks down on the UI plane, one world unit a pixel: screen (x, y) is world (x, z).
		Camera camUI = camera("CamUI", null);
		camUI.orthographicSize = h / 2f;
		// Placed over the screen centre and looking straight down: on a 1920 by 1080 screen it
		// sits at (960, 2500, 540), and a size of 540 shows z from 0 to 1080, so a UI point (x, z)
		// appears at pixel (x, z).
		camUI.transform.position = new Vector3(w / 2f, 2500f, h / 2f);
		camUI.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
	}

	static void buildUI(bool world)
	{
		GameObject go = obj("UI");
		// Every UI element is a child of this root, 600 units below the UI camera, so local (x, 0,
		// z) maps straight to screen pixels.
		go.transform.position = new Vector3(0f, 1900f, 0f);
		UI ui = go.AddComponent<UI>();
		ui.alphaVersionTxt = text("AlphaVersion", go);
		// Both black screens start fully transparent; the lower one is also inactive until used.
		ui.blackScreen = sprite("BlackScreen", go, new Color(0f, 0f, 0f, 0f), false).gameObject;
		ui.blackScreenTop = sprite("BlackScreenTop", go, new Color(0f, 0f, 0f, 0f)).gameObject;
		ui.journal = obj("Journal", go, 0f, 0f, false).AddComponent<Journal>();
		// A dialogue can close through this top-right button, inactive until a menu shows it.
		ui.closeCurrentMenuBtn = button("CloseCurrentMenu", go, "closeCurrentMenu", w - 100f, h - 30f, false);
		// The day notifier is not stored on UI and starts as fully transparent white.
		text("DayNotifier", go, "", w / 2f, h - 100f).color = new Color(1f, 1f, 1f, 0f);
		ui.clock = text("Clock", go, "", w - 150f, h - 30f);
		// The menu object is built inactive, so the components added to it and its children wait
		// to wake until it is first shown.
		ui.mainMenu = buildMainMenu(obj("MainMenu", go, 0f, 0f, false));
		if (world)
			buildPlayerUI(ui);
	}

	/// <summary>
	/// The in-game HUD and menus: bars, cursor, popups, journal, dialogue, leveling and skill screens,
	/// map, the loading screen and the overlays UI toggles.
	/// </summary>
	static void buildPlayerUI(UI ui)
	{
		GameObject go = ui.gameObject;
		ui.noise = sprite("Noise", go, new Color(1f, 1f, 1f, 0.2f), false);
		ui.helpScreen = obj("HelpScreen", go, 0f, 0f, false);
		// The bar group sits near the bottom-left, at (150, 60); the health bar is at its origin
		// and the skill bar 40 above it.
		ui.bars = obj("Bars", go, 150f, 60f);
		ui.healthBarFull = sprite("HealthBarFull", ui.bars, Color.white);
		sprite("LowHealthOverlay", go, new Color(1f, 1f, 1f, 0f)).gameObject.AddComponent<BloodOverlay>();
		obj("Skillbar", ui.bars, 0f, 40f).AddComponent<Skillbar>();
		// The saving indicator sits at the bottom-right and starts hidden, with a transparent
		// icon.
		ui.savingIndicator = obj("SavingIndicator", go, w - 100f, 60f, false);
		sprite("Icon", ui.savingIndicator, new Color(1f, 1f, 1f, 0f));
		ui.loadingScreen = obj("LoadingScreen", go, w / 2f, h / 2f, false);
		text("LoadingText", ui.loadingScreen);
		ui.EarlyAccessEndScreen = obj("EarlyAccessEndScreen", go, w / 2f, h / 2f, false);
		ui.poisonOverlay = obj("PoisonOverlay", go).transform;
		ui.rainOverlay = obj("RainOverlay", go).transform;
		ui.JournalInfoPopup = obj("JournalInfoPopup", go, w - 200f, h - 100f, false).transform;
		sprite("Icon", ui.JournalInfoPopup.gameObject, Color.white);
		sprite("InvIcon", ui.JournalInfoPopup.gameObject, Color.white);
		text("Title", ui.JournalInfoPopup.gameObject);
		text("Desc", ui.JournalInfoPopup.gameObject, "", 0f, -30f);
		ui.videoOverlay = obj("VideoOverlay", go, w / 2f, h / 2f, false);
		ui.videoOverlay.AddComponent<MeshRenderer>();
		ui.biomeMessage = text("BiomeMessage", go, "", w / 2f, h - 150f).gameObject;
		ui.simpleVignette = obj("SimpleVignette", go);
		GameObject interactiveItem = obj("InteractiveItem", go, w / 2f, h / 2f, false);
		interactiveItem.AddComponent<MeshRenderer>();
		// Centred through PositionMe and clickable through Button, with interactiveItemClick as
		// its function.
		interactiveItem.AddComponent<PositionMe>().screenAnchor = ScreenAnchor.MiddleCenter;
		interactiveItem.AddComponent<Button>().function = "interactiveItemClick";

		GameObject cursorGO = obj("Cursor", go);
		cursorGO.AddComponent<tk2dSprite>();
		cursorGO.AddComponent<tk2dUISpriteAnimator>();
		// The sprite and its animator are added to the cursor object before Cursor, so they are
		// present when Cursor is added.
		ui.cursor = cursorGO.AddComponent<Cursor>();
		ui.cursor.isCursor = true;
		// The action text sits 30 right and 30 below the cursor's origin.
		ui.cursor.actionText = text("ActionText", cursorGO, "", 30f, -30f);
		ui.cursor.plus = obj("Plus", cursorGO, 0f, 0f, false);
		ui.cursor.cycleIndicator = obj("CycleIndicator", cursorGO, 0f, 0f, false);

		GameObject popup = obj("ItemPopup", go);
		popup.AddComponent<ItemPopup>();
		text("Name", obj("UpperBar", popup));
		tk2dClippedSprite lowerBar = obj("LowerBar", popup).AddComponent<tk2dClippedSprite>();
		text("Description", lowerBar.gameObject).gameObject.AddComponent<MeshRenderer>();
		obj("Bottom", lowerBar.gameObject, 0f, -300f);
		text("Value", lowerBar.gameObject);

		GameObject bar = obj("EnemyHealthBar", go, w / 2f, h - 60f);
		// The chained assignment stores the same component on UI and in the local used to fill in
		// its parts.
		EnemyHealthBar enemyBar = ui.enemyHealthBar = bar.AddComponent<EnemyHealthBar>();
		enemyBar.empty = obj("Empty", bar).AddComponent<tk2dClippedSprite>();
		enemyBar.full = obj("Full", bar).AddComponent<tk2dClippedSprite>();
		enemyBar.ender = obj("Ender", bar).transform;

		Journal journal = ui.journal;
		GameObject journalGO = journal.gameObject;
		journal.bookmarks = obj("Bookmarks", journalGO).AddComponent<tk2dSprite>();
		journal.pages = obj("Pages", journalGO).AddComponent<tk2dSprite>();
		journal.me = obj("Me", journalGO).transform;
		journal.journalEntries = obj("JournalEntries", journalGO).transform;
		journal.notes = obj("Notes", journalGO).transform;
		journal.keys = obj("Keys", journalGO).transform;
		journal.items = obj("Items", journalGO).transform;
		journal.locations = obj("Locations", journalGO).transform;
		// The pages lay their lines out from the screen centre along local y, turned to run up the screen.
		foreach (Transform page in new Transform[] { journal.me, journal.journalEntries, journal.notes, journal.keys, journal.items, journal.locations }) {
			page.localPosition = new Vector3(w / 2f, 0f, h / 2f);
			page.localRotation = Quaternion.Euler(90f, 0f, 0f);
		}
		// The journal's tabs and page buttons: colliders on layer 17 that Journal.Update raycasts.
		string[] tabs = { "MeBtn", "JournalBtn", "NotesBtn", "KeysBtn", "ItemsBtn", "PreviousPageBtn", "NextPageBtn" };
		for (int i = 0; i < tabs.Length; i++) {
			// Seven tabs 100 apart, starting 300 left of centre: on a 1920-wide screen their x
			// runs from 660 to 1260, all 400 above the centre.
			GameObject tab = obj(tabs[i], journalGO, w / 2f - 300f + i * 100f, h / 2f + 400f);
			tab.layer = 17;
			tab.AddComponent<BoxCollider>().size = new Vector3(90f, 1f, 30f);
		}
		// The note hangs from the UI root, not the journal, so it can show while the journal
		// object is hidden.
		journal.note = obj("Note", go, w / 2f, h / 2f, false);
		journal.note.AddComponent<UIJournalNote>();
		GameObject noteBackground = obj("Background", journal.note);
		noteBackground.AddComponent<MeshRenderer>();
		noteBackground.AddComponent<BoxCollider>();
		obj("Texts", journal.note, 0f, 0f);

		GameObject dialogue = obj("DialogueWindow", go, 0f, 0f, false);
		DialogueWindow window = ui.dialogueWindow = dialogue.AddComponent<DialogueWindow>();
		window.background = obj("Background", dialogue).transform;
		window.portrait = obj("Portrait", dialogue).transform;
		window.portrait.gameObject.AddComponent<MeshRenderer>();
		window.options = obj("Options", dialogue, w / 2f, h / 2f).transform;
		window.showItems = obj("ShowItems", dialogue, w / 2f, h / 2f, false).transform;
		window.dialogue = obj("Dialogue", dialogue, w / 2f, h / 2f, false).transform;
		// Of the dialogue window's panels, only these three get PositionMe, centred on screen.
		foreach (Transform panel in new Transform[] { window.options, window.showItems, window.dialogue })
			panel.gameObject.AddComponent<PositionMe>().screenAnchor = ScreenAnchor.MiddleCenter;
		// Trading and the inventory background are stored but start hidden, with no anchoring.
		window.trading = obj("Trading", dialogue, w / 2f, h / 2f, false).transform;
		window.inventoryBackground = obj("InventoryBackground", dialogue, 0f, 0f, false).transform;

		GameObject leveling = obj("LevelingMenu", go, w / 2f, h / 2f, false);
		LevelingMenu levelingMenu = ui.LevelingMenu = leveling.AddComponent<LevelingMenu>();
		levelingMenu.LevelingLiquid = obj("LevelingLiquid", leveling).transform;
		levelingMenu.InventoryBackground = obj("InventoryBackground", leveling, 0f, 0f, false).transform;
		levelingMenu.Dose = text("Dose", leveling);
		levelingMenu.Ml = text("Ml", leveling);
		sprite("BackgroundTop", leveling, Color.white);
		// The close button sits 300 right and 300 below the menu's centre.
		button("Close", leveling, "closeLevelingScreen", 300f, -300f);

		GameObject skills = obj("SkillsMenu", go, w / 2f, h / 2f, false);
		SkillsMenu skillsMenu = skills.AddComponent<SkillsMenu>();
		skillsMenu.thisUI = skills;
		// The skill tiers come from a prefab instance under the skills menu.
		skillsMenu.skillTiers = instance("SkillTiers", skills.transform).GetComponent<SkillTiers>();
		button("Confirm", skills, "closeSkillsScreen", 0f, -400f);
		ui.skillsMenu = skills.transform;
		// The points and slots menus are built active, unlike most menus here.
		SkillPointsMenu skillPoints = obj("SkillPointsMenu", go, w / 2f, h / 2f).AddComponent<SkillPointsMenu>();
		skillPoints.skillPointsText = text("SkillPoints", skillPoints.gameObject);
		obj("SkillSlotsMenu", go, w / 2f, h / 2f).AddComponent<SkillSlotsMenu>();

		// The map starts hidden at screen centre; the item and construction menus sit at the UI
		// root's origin.
		obj("Map", go, w / 2f, h / 2f, false).AddComponent<Map>();
		obj("ItemMenu", go).AddComponent<ItemMenu>();
		ConstructionMenu constructionMenu = obj("ConstructionMenu", go).AddComponent<ConstructionMenu>();
		constructionMenu.currentConstruction = obj("CurrentConstruction", constructionMenu.gameObject).AddComponent<ConstructionIcon>();
		GameObject constructionPopup = obj("ConstructionPopup", go);
		constructionPopup.AddComponent<ConstructionPopup>();
		text("Title", obj("Upperbar", constructionPopup));
	}

	/// <summary>
	/// The world scene's own objects: the generator and culling grid, path finding, the clouds, the
	/// inventories' controller and the player (inactive until the world is ready) with his
	/// backpack, hotbar and crafting grid.
	/// </summary>
	static void buildWorld()
	{
		// The generator is created before the grids and the player, at the scene root.
		instance("WorldGenerator", null);
		// The scene's spawn pools: every prefab in Resources/Pools/<pool>/ joins that pool.
		foreach (string pool in new string[] { "FX", "UI", "Sensors" }) {
			foreach (Object prefab in Resources.LoadAll("Pools/" + pool, typeof(GameObject)))
				PoolManager.Pools[pool].prefabs[prefab.name] = ((GameObject)prefab).transform;
		}
		GameObject grid = obj("WorldGrid");
		WorldGrid worldGrid = grid.AddComponent<WorldGrid>();
		// The grid objects database sits on the same object as the WorldGrid that references it.
		worldGrid.gridObjectsDatabase = grid.AddComponent<GridObjectsDatabase>();
		obj("Pathfinding").AddComponent<AstarPath>();
		obj("Clouds_raining", obj("Clouds").transform).AddComponent<MeshRenderer>();
		obj("InventoryController").AddComponent<InventoryController>();

		// The player is built inactive, so every component below is added before any of them
		// wakes.
		GameObject go = obj("Player", null, false);
		go.layer = 11;
		go.AddComponent<tk2dSprite>();
		// A missing or differently typed asset under this name leaves the animator's library null,
		// because of the as cast.
		go.AddComponent<tk2dSpriteAnimator>().Library = Resources.Load("PlayerNoneAnims", typeof(tk2dSpriteAnimation)) as tk2dSpriteAnimation;
		go.AddComponent<Rigidbody>();
		CapsuleCollider body = go.AddComponent<CapsuleCollider>();
		body.radius = 15f;  // a creature's size: their shots and strikes reach it
		// A height equal to twice the radius makes the capsule a ball 30 across.
		body.height = 30f;
		Player player = go.AddComponent<Player>();
		player.effects = go.AddComponent<CharacterEffects>();
		player.skills = go.AddComponent<PlayerSkills>();
		// Every skill under Resources/Skills is offered and can be restored from a save.
		foreach (Object skill in Resources.LoadAll("Skills", typeof(PlayerSkill))) {
			player.skills.availableSkills.Add((PlayerSkill)skill);
			player.skills.progressionSkills.Add((PlayerSkill)skill);
		}
		player.skills.thirdEyeActiveTime = 10f;
		player.skills.thirdEyeRegenTime = 60f;
		// The chained assignments start health and stamina full at their maximum of 100.
		player.maxHealth = player.health = 100f;
		player.maxStamina = player.stamina = 100f;
		CharacterSounds sounds = player.sounds = go.AddComponent<CharacterSounds>();
		// The sound component is linked back to the player and marked as the player's own.
		sounds.isPlayer = true;
		sounds.character = player;
		sounds.footstepVolume = 0.5f;
		sounds.footstepGrass = "footsteps_grass";
		sounds.footstepWater = "footsteps_water";
		sounds.footstepTiles = "footsteps_tiles";
		sounds.footstepWood = "footsteps_wood";
		sprite("CursorTopMask", go, Color.white);
		player.MouseText = obj("MouseText", go);
		GameObject flashlight = obj("Flashlight", go);
		flashlight.layer = 2;  // only its bounds are used (lit path nodes): rays and sight pass through
		BoxCollider beam = flashlight.AddComponent<BoxCollider>();
		// Neither the beam's centre nor its object is moved, so the box is centred on the player:
		// 150 to each side and 300 forward and back.
		beam.size = new Vector3(300f, 10f, 600f);
		beam.isTrigger = true;
		player.flashlightCollider = beam;
		// The player's triggers (layer 2, like the flashlight): PlayerTrigger over the view reveals map
		// elements and enters locations; PlayerTrigger2 wakes the free creatures within 2000 (night
		// spawns come 1500 away) and lets go of those that leave.
		trigger("PlayerTrigger", go, w / 2f).AddComponent<PlayerTrigger>();
		trigger("PlayerTrigger2", go, 2000f).AddComponent<PlayerTrigger2>();
		Crosshair crosshair = obj("Crosshair", go).AddComponent<Crosshair>();
		crosshair.line1Sprite = sprite("Line1", crosshair.gameObject, Color.white);
		crosshair.line2Sprite = sprite("Line2", crosshair.gameObject, Color.white);
		crosshair.line1 = crosshair.line1Sprite.transform;
		crosshair.line2 = crosshair.line2Sprite.transform;
		// The three inventories get 8, 5 and 8 empty slots.
		inventory("Inventory", go, Inventory.InvType.playerInv, 8);
		inventory("Hotbar", go, Inventory.InvType.hotbar, 5);
		inventory("Crafting", go, Inventory.InvType.crafting, 8);
	}

	/// <summary>A ball trigger on the player: it reaches as far whichever way he faces.</summary>
	static GameObject trigger(string name, GameObject parent, float radius)
	{
		GameObject go = obj(name, parent);
		go.layer = 2;
		// A sphere on layer 2, the same layer as the flashlight.
		SphereCollider area = go.AddComponent<SphereCollider>();
		area.radius = radius;
		area.isTrigger = true;
		return go;
	}

	static void inventory(string name, GameObject player, Inventory.InvType type, int slots)
	{
		Inventory inv = obj(name, player).AddComponent<Inventory>();
		inv.invType = type;
		// Each slot is a new InvSlot, so no two slots share an instance.
		for (int i = 0; i < slots; i++)
			inv.slots.Add(new InvSlot());
	}

	/// <summary>
	/// The main menu (also the in-game pause menu): Menu0's buttons, the options with their video,
	/// audio and controls panels, the profile screens and the dialog boxes, laid out around the
	/// screen centre so Button's raycasts can reach them.
	/// </summary>
	static MainMenu buildMainMenu(GameObject go)
	{
		// The menu sits 10 units above the rest of the UI, closer to the UI camera.
		go.transform.localPosition = new Vector3(0f, 10f, 0f);
		MainMenu menu = go.AddComponent<MainMenu>();
		// x and z are the screen centre; the main column steps down 40 at a time from 120 above
		// it.
		float x = w / 2f, z = h / 2f;
		menu.CurrentVersion = text("CurrentVersion", go, "", 100f, 30f);
		menu.AvailableVersion = text("AvailableVersion", go, "", 100f, 60f);

		GameObject menu0 = menu.Menu0 = obj("Menu0", go);
		menu.playBtn = button("Play", menu0, "newGameBtn", x, z + 120f);
		// Play and Resume share the same spot; ResumeBtn keeps the sprite added on top, not the
		// GameObject.
		menu.ResumeBtn = button("Resume", menu0, "resumeGame", x, z + 120f).AddComponent<tk2dSprite>();
		menu.mainMenuBtn = button("MainMenu", menu0, "mainMenuBtn", x, z + 80f);
		button("Options", menu0, "options", x, z + 40f);
		menu.quitBtn = button("Quit", menu0, "tryToQuit", x, z);
		// Of the main column, only Quit gets PositionMe, centred on screen.
		menu.quitBtn.AddComponent<PositionMe>().screenAnchor = ScreenAnchor.MiddleCenter;

		GameObject options = menu.OptionsMenu = obj("OptionsMenu", go, 0f, 0f, false);
		// The options tabs form a column 300 left of centre, from 120 above the centre down to 80
		// below it, 40 apart.
		GameObject videoTab = button("Video", options, "videoOptions", x - 300f, z + 120f);
		GameObject audioTab = button("Audio", options, "audioOptions", x - 300f, z + 80f);
		GameObject controlsTab = button("Controls", options, "controlsOptions", x - 300f, z + 40f);
		button("Back", options, "returnToMenuFromOptions", x - 300f, z);
		menu.ApplyOptionsBtn = button("Apply", options, "applyOptionsBtn", x - 300f, z - 40f);
		menu.RevertOptionsBtn = button("Revert", options, "revertOptionsSettings", x - 300f, z - 80f);

		GameObject video = obj("VideoMenu", options, 0f, 0f, false);
		VideoMenu videoMenu = menu.VideoMenu = video.AddComponent<VideoMenu>();
		// button returns the GameObject, so its Button component is fetched for the menu.
		videoMenu.Button = videoTab.GetComponent<Button>();
		GameObject postFX = button("PostFXQuality", video, "postFXQualityBtn", x, z + 120f);
		postFX.AddComponent<LocalizedText>();
		videoMenu.PostFXQualityText = postFX.GetComponent<tk2dTextMesh>();
		videoMenu.LanguageText = button("Language", video, "switchLanguage", x, z + 80f).GetComponent<tk2dTextMesh>();
		videoMenu.VsyncText = button("Vsync", video, "switchVsync", x, z + 40f).GetComponent<tk2dTextMesh>();
		videoMenu.FullscreenText = button("Fullscreen", video, "switchFullscreen", x, z).GetComponent<tk2dTextMesh>();
		// Unlike the three text fields above, this one holds the button's GameObject.
		videoMenu.currentResolutionText = button("Resolution", video, "setResolution", x, z - 40f);
		videoMenu.resolutionsMenu = obj("Resolutions", video, x + 250f, z);
		button("Gamma", video, "displayGammaBox", x, z - 80f);

		GameObject audio = obj("AudioMenu", options, 0f, 0f, false);
		AudioMenu audioMenu = menu.AudioMenu = audio.AddComponent<AudioMenu>();
		// slider takes only z, so each slider is moved to the centre column afterwards: on a
		// 1920-wide screen, x 0 becomes 960.
		audioMenu.musicSlider = slider("Music", audio, z + 80f);
		audioMenu.soundSlider = slider("Sound", audio, z + 40f);
		// The audio panel is inactive, so OnEnable, which pushes Magnitude to the mixer, runs only
		// when the panel is shown, after these names are set.
		audioMenu.musicSlider.mixerVolume = "musicVol";
		audioMenu.soundSlider.mixerVolume = "soundVol";
		audioMenu.musicSlider.transform.localPosition += new Vector3(x, 0f, 0f);
		audioMenu.soundSlider.transform.localPosition += new Vector3(x, 0f, 0f);

		// The slider places the key list at x 0 of the controls panel, so the panel sits at the centre.
		GameObject controls = obj("ControlsMenu", options, x, 0f, false);
		ControlsMenu controlsMenu = menu.ControlsMenu = controls.AddComponent<ControlsMenu>();
		controlsMenu.Button = controlsTab.GetComponent<Button>();
		controlsMenu.inputs = obj("Inputs", controls, 0f, z + 200f);
		// The scroll bar stands 300 right of the panel's centre, a collider 20 wide and 460 tall.
		GameObject bar = obj("Slider", controls, 300f, z);
		bar.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 460f);
		controlsMenu.controlsSlider = bar.AddComponent<ControlsSlider>();
		controlsMenu.controlsSlider.button = obj("Button", bar).transform;
		// The key list's transform is what the scroll bar moves.
		controlsMenu.controlsSlider.inputs = controlsMenu.inputs.transform;
		controlsMenu.relativeControlsBtn = button("RelativeControls", controls, "switchRelativeControls", 0f, z - 260f).GetComponent<tk2dTextMesh>();
		button("RevertControls", controls, "revertControls", 0f, z - 300f);

		// The profile screens sit at screen centre, so their buttons' positions are offsets from
		// it.
		menu.profilesMenu = obj("ProfilesMenu", go, x, z, false);
		button("Back", menu.profilesMenu, "gameProfilesBack", 0f, -300f);

		GameObject profile = menu.gameProfileAdvanced = obj("GameProfileAdvanced", go, x, z, false);
		// The advanced profile screen is laid out as one column, 40 apart, from 160 above the
		// centre down to 40 below it.
		text("Day", profile, "", 0f, 160f);
		button("PermadeathBtn", profile, "switchPermadeath", 0f, 120f);
		button("SkipPrologueBtn", profile, "switchSkipPrologue", 0f, 80f);
		text("SkipPrologueText", profile, "SkipPrologue", -200f, 80f);
		button("Play", profile, "playProfile", 0f, 40f);
		button("DeleteBtn", profile, "gameProfileAdvancedDelete", 0f, 0f);
		button("Back", profile, "gameProfileAdvancedBack", 0f, -40f);

		menu.confirmBox = box("ConfirmBox", go, "confirmBoxYes", "confirmBoxNo");
		// Only the confirm box gets a second title, hidden, 60 above its centre.
		text("Title2", menu.confirmBox, "", 0f, 60f, false);
		menu.applySettingsBox = box("ApplySettingsBox", go, "applySettingsBoxApply", "applySettingsBoxDiscard");
		menu.restartBox = box("RestartBox", go, "restartBoxYes", "restartBoxNo");
		menu.newGameBox = box("NewGameBox", go, "newGame", "hideNewGameBox");
		// The boxes built with a null second choice get only a Yes button.
		menu.earlyAccessBox = box("EarlyAccessBox", go, "hideEarlyAccessBox", null);
		menu.newVerBox = box("NewVersionBox", go, "readNewVersionChanges", null);
		menu.gammaBox = box("GammaBox", go, "hideGammaBox", null);
		// The gamma slider stores its value under the Gamma key as it moves; it sits 40 above the
		// box's centre.
		menu.gammaSlider = slider("Gamma", menu.gammaBox, 40f, "Gamma");
		return menu;
	}

	/// <summary>A hidden dialog box: a localized title and a yes (and maybe a no) button.</summary>
	static GameObject box(string name, GameObject parent, string yes, string no)
	{
		// Centred on screen and hidden; the title sits 100 above the centre, and Yes and No 100 to
		// its left and right.
		GameObject go = obj(name, parent, w / 2f, h / 2f, false);
		text("Title", go, "", 0f, 100f).gameObject.AddComponent<LocalizedText>();
		button("Yes", go, yes, -100f, 0f);
		if (no != null)
			button("No", go, no, 100f, 0f);
		return go;
	}
}
