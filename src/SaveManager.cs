/*
 * Saves and restores game state as JSON. Storage is either local files under
 * Application.persistentDataPath or Steam remote storage, chosen by Core.initializedSteam. Objects
 * in staticObjects and dynamicObjects get unique ids and are captured as SavedObj records:
 * transform data plus SaveState snapshots of supported components. Each save rewrites the dynamic
 * file, while the static file, which also holds the serialized pathfinding graph, is written only
 * when it is missing or a new outside location was added. Load decrypts both files with SimpleAES
 * when doEncrypt is set, rebuilds objects from prefab names, reparents them by id, then applies
 * component and global states. updateFilePaths must run once Core.currentProfile is set, so that
 * every path points at that profile's folder.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Pathfinding.Serialization;
using System.Linq;
using System.Text;
using System.Diagnostics;
using DG.Tweening;

/// <summary>
/// MonoBehaviour that owns the prefab lookup, the id-to-transform map and the file paths shared by
/// the save, load and profile methods below. Most methods read global systems through Core, so they
/// assume those singletons already exist when called.
/// </summary>
public class SaveManager : MonoBehaviour {

	
	/// <summary>
	/// Callback type for onSaved. Save invokes it as its final step, after the files are written
	/// and the saving indicator is shown.
	/// </summary>
	public delegate void saveDelegate();
	/// <summary>
	/// Invoked at the end of a Save that passed its guards. It is null when nothing has subscribed,
	/// which Save checks before calling.
	/// </summary>
	public saveDelegate onSaved;

	/// <summary>
	/// Maps a saved object name to a path under Resources/prefabs. Awake builds it from the paired
	/// prefabNames and prefabPaths lists. When a name repeats, the first entry wins and later ones
	/// are only reported as errors.
	/// </summary>
	public Dictionary<string, string> prefabDictionary = new Dictionary<string, string>();
	/// <summary>
	/// Maps a unique id to its Transform. Load clears it at the start and reads it afterwards to
	/// turn each loaded object's pID into a parent transform. An id missing from the map leaves
	/// that object unparented and logs an error.
	/// </summary>
	public Dictionary<int, Transform> uniqueIdDict = new Dictionary<int, Transform>();
	/// <summary>
	/// Pairs each SavedObj with the GameObject that loadObj created for it. SavedObj defines no
	/// equality of its own, so keys are distinct record instances. Load walks this map once every
	/// object exists, then clears it.
	/// </summary>
	public Dictionary<SavedObj, GameObject> loadedObjects = new Dictionary<SavedObj, GameObject>();

	/// <summary>
	/// Relative remote-storage name under Steam ("prof2/sav.dat" for profile 2), otherwise an
	/// absolute path. Set by updateFilePaths and left unchanged when no profile is current.
	/// </summary>
	public string dynamicFile;
	/// <summary>
	/// Static-world file in the same profile folder. Save writes it only when it is missing or when
	/// a new outside location was added.
	/// </summary>
	public string staticFile;
	/// <summary>
	/// Set alongside the other two paths for the current profile. deleteSave removes sav.dat and
	/// savs.dat, not this file.
	/// </summary>
	public string outsideFile;
	public List<GameObject> savers;
	/// <summary>
	/// Paired by index with prefabPaths: entry i of one belongs with entry i of the other. Awake
	/// empties both lists after copying them into prefabDictionary.
	/// </summary>
	public List <String> prefabNames;
	public List <String> prefabPaths;
	/// <summary>
	/// Objects written to the static file. Load clears this list before rebuilding; it is refilled
	/// outside this class (Core.addToSaveable is passed false for static objects).
	/// </summary>
	public List <Transform> staticObjects;
	/// <summary>
	/// Objects written to the dynamic file on every successful Save. Null entries are skipped when
	/// saving and when assigning ids.
	/// </summary>
	public List <Transform> dynamicObjects;
	public List <Transform> uniqueIdList;
    /// <summary>
    /// Locations created by loadComponents during Load. initLocations initializes each one after
    /// the deferred wait, then empties the list.
    /// </summary>
    public List<Location> loadedLocations;
    public bool showSaveUI;


	/// <summary>
	/// Left at the enum default (no indentation) unless doEncrypt is false when Awake reaches its
	/// end, in which case saved JSON is indented.
	/// </summary>
	Formatting formatting;
	/// <summary>
	/// Awake sets this to true. When true, every save string passes through SimpleAES before
	/// writing and is decrypted after reading; profiles, dynamic and static files all follow it.
	/// </summary>
	public bool doEncrypt = false;

	/// <summary>
	/// Local file read by loadPlayer. It holds a JSON array of three JSON strings: the player
	/// state, then the inventory, then the hotbar.
	/// </summary>
	public string playerStateFile;

	public string[] playerState = new string[3];
	/// <summary>
	/// Counter restored by SaveManager.SaveState, the first state Load applies, and stored in every
	/// dynamic save.
	/// </summary>
	public int currentUniqueID;

	/// <summary>
	/// Set to the current local time by each Save that passes its guards, and by each Load.
	/// </summary>
	public System.DateTime lastTimeSaved;
	public bool haveSaved;

	/// <summary>
	/// Relative default. updateFilePaths replaces it with an absolute local path when Steam is not
	/// initialized.
	/// </summary>
	private string profilesFile = "profs.dat";

    /// <summary>
    /// Runs before any save work: it creates the local profile folders, fixes file paths, builds
    /// the prefab map and picks the JSON formatting.
    /// </summary>
    void Awake()
    {
        // Without Steam, five local folders prof1 to prof5 are made up front. File.WriteAllBytes
        // and WriteAllText throw when the target folder does not exist, so saving into profN would
        // fail without them.
        if (!Core.initializedSteam)
        {
            if (!Directory.Exists(Application.persistentDataPath + "/prof1"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/prof1");
            }
            if (!Directory.Exists(Application.persistentDataPath + "/prof2"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/prof2");
            }
            if (!Directory.Exists(Application.persistentDataPath + "/prof3"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/prof3");
            }
            if (!Directory.Exists(Application.persistentDataPath + "/prof4"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/prof4");
            }
            if (!Directory.Exists(Application.persistentDataPath + "/prof5"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/prof5");
            }
        }
        // Forced on, so any value set in the inspector is replaced before the formatting check
        // below.
        doEncrypt = true;

        // This reduces to "Core.coreStarted is false, or there is no WorldGenerator". Example:
        // with coreStarted true and a WorldGenerator present, the block is skipped and
        // prefabDictionary keeps whatever it already holds.
        if ((!Core.coreStarted && Core.WorldGenerator != null) || (Core.WorldGenerator == null))
        {
            updateFilePaths();
            prefabDictionary.Clear();
            // Indexes prefabPaths with the same i, so prefabPaths needs at least as many entries
            // as prefabNames or this throws.
            for (int i = 0; i < prefabNames.Count; i++)
            {
                // Null names are skipped, and so is their paired path.
                if (prefabNames[i] != null)
                {
                    if (!prefabDictionary.ContainsKey(prefabNames[i]))
                    {
                        prefabDictionary.Add(prefabNames[i], prefabPaths[i]);
                    }
                    else
                    {
                        if (Core.displayTestMessages) UnityEngine.Debug.LogError("prefabDictionary already contains key " + prefabNames[i]);
                    }
                }
            }
            // After copying, the lists are emptied and the dictionary becomes the only
            // name-to-path source. A second pass through this block would rebuild an empty
            // dictionary.
            prefabNames.Clear();
            prefabPaths.Clear();
        }

        // Only an unencrypted setup gets indented output; otherwise formatting keeps its default.
        if (!doEncrypt)
        {
            formatting = Formatting.Indented;
        }

    }

    /// <summary>
    /// Recomputes every save path from Core.currentProfile. For profile id 3 without Steam,
    /// dynamicFile becomes persistentDataPath + "/prof3/sav.dat"; under Steam it is just
    /// "prof3/sav.dat". With no current profile, the three save paths keep their old values.
    /// </summary>
    public void updateFilePaths()
    {
        // The player state file stays local on both storage paths.
        playerStateFile = Application.persistentDataPath + "/playerState.dat";
        if (Core.initializedSteam)
        {
            if (Core.currentProfile != null)
            {
                dynamicFile = "prof" + Core.currentProfile.id + "/sav.dat";
                staticFile = "prof" + Core.currentProfile.id + "/savs.dat";
                outsideFile = "prof" + Core.currentProfile.id + "/savo.dat";
            }
            profilesFile = "profs.dat";
        }
        else
        {
            if (Core.currentProfile != null)
            {
                dynamicFile = Application.persistentDataPath + "/prof" + Core.currentProfile.id + "/sav.dat";
                staticFile = Application.persistentDataPath + "/prof" + Core.currentProfile.id + "/savs.dat";
                outsideFile = Application.persistentDataPath + "/prof" + Core.currentProfile.id + "/savo.dat";
            }
            profilesFile = Application.persistentDataPath + "/profs.dat";
        }
    }

    /// <summary>
    /// Reports whether the current profile's dynamic file exists, in remote storage or on disk. The
    /// static file is not checked.
    /// </summary>
    public bool saveExists()
    {
        if (Core.initializedSteam)
        {
            if (Steamworks.SteamRemoteStorage.FileExists(dynamicFile))
            {
                return true;
            }
        }
        else
        {
            if (File.Exists(dynamicFile))
            {
                return true;
            }
        }

        return false;
    }

    void Start ()
    {
		
    }

	/// <summary>
	/// Reads the profiles file into a MainMenu.SaveState. It returns null when the file is absent
	/// or decrypts to an empty string. When decryption or parsing inside a try fails, it calls
	/// deleteSaves, which wipes all five profile saves and the profiles file, and returns null.
	/// </summary>
	public MainMenu.SaveState loadGameProfiles()
	{
        if (Core.initializedSteam)
        {
            if (Steamworks.SteamRemoteStorage.FileExists(profilesFile))
            {
                // The buffer is sized from the remote file size, so the whole file is read in one
                // FileRead call.
                int size = Steamworks.SteamRemoteStorage.GetFileSize(profilesFile);
                byte[] data = new byte[size];
                if (doEncrypt)
                {
                    Steamworks.SteamRemoteStorage.FileRead(profilesFile, data, size);
                    string s = string.Empty;
                    try
                    {
                        // Only decryption is inside the try here. A JSON error from the
                        // deserialize below goes to the caller and does not trigger deleteSaves.
                        s = Decrypt(System.Text.Encoding.UTF8.GetString(data));
                    }
                    catch
                    {
                        UnityEngine.Debug.Log("erorr while deserializing profiles file, deleting");
                        deleteSaves();
                        s = string.Empty;
                    }
                    if (s != string.Empty)
                    {
                        return JsonConvert.DeserializeObject<MainMenu.SaveState>(s);
                    }
                    return null;
                }
                else
                {
                    Steamworks.SteamRemoteStorage.FileRead(profilesFile, data, size);
                    // Unencrypted remote profiles are parsed with no catch, so malformed JSON
                    // throws to the caller.
                    return JsonConvert.DeserializeObject<MainMenu.SaveState>(System.Text.Encoding.UTF8.GetString(data, 0, size));
                }
            }
        }
        else
        {
            if (File.Exists(profilesFile))
            {
                if (doEncrypt)
                {

                    // Locally, decryption and parsing share one try, so either failure deletes all
                    // saves.
                    MainMenu.SaveState sS = null;
                    try
                    {
                        sS = JsonConvert.DeserializeObject<MainMenu.SaveState>(Decrypt(File.ReadAllText(profilesFile)));
                    }
                    catch
                    {
                        UnityEngine.Debug.Log("erorr while deserializing profiles file, deleting");
                        deleteSaves();
                        sS = null;
                    }
                    if (sS != null)
                    {
                        return sS;
                    }

                    return null;
                }

                // Reached only when doEncrypt is false. The plain JSON is parsed with the same
                // delete-on-failure rule.
                MainMenu.SaveState ssS = null;
                try
                {
                    ssS = JsonConvert.DeserializeObject<MainMenu.SaveState>(File.ReadAllText(profilesFile));
                }
                catch
                {
                    UnityEngine.Debug.Log("erorr while deserializing profiles file, deleting");
                    deleteSaves();
                    ssS = null;
                }
                if (ssS != null)
                {
                    return ssS;
                }
                return null;
            }
        }

        return null;
    }


	/// <summary>
	/// Resets the current profile to an inactive, day-0, non-hardcore slot and deletes its sav.dat
	/// and savs.dat. It then writes the reset profile into Core.profiles by matching id, so the
	/// rewritten profiles file shows the slot as empty. With no current profile it only logs.
	/// </summary>
	public void deleteCurrentProfile()
	{
		if (Core.currentProfile != null) {
			Core.currentProfile.Active = false;
			Core.currentProfile.day = 0;
			Core.currentProfile.hardcoreMode = false;
			deleteSave (Core.currentProfile.id);
			for (int i = 0; i < Core.profiles.Count; i++) {
				if (Core.profiles [i].id == Core.currentProfile.id) {
					Core.profiles [i] = Core.currentProfile;
				}
			}
			saveProfilesFile();
		} else {
			if (Core.displayTestMessages) {
				UnityEngine.Debug.Log("No profile loaded");
			}
		}
	}

    public void saveOutsideLocations()
    {
        
    }

    /// <summary>
    /// Serializes the main menu's profile state, encrypts it when doEncrypt is set, and writes it.
    /// The remote write replaces the file in place; the local path deletes any existing file first
    /// and then writes the new text.
    /// </summary>
    void saveProfilesFile()
    {
        string s = JsonConvert.SerializeObject(new MainMenu.SaveState(Core.UI.mainMenu), formatting);
        if (doEncrypt)
        {
            s = Encrypt(s);
        }
        if (Core.initializedSteam)
        {
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            Steamworks.SteamRemoteStorage.FileWrite(profilesFile, bytes, bytes.Length);
        }
        else
        {
            if (File.Exists(profilesFile)) File.Delete(profilesFile);
            File.WriteAllText (profilesFile, s);
        }
    }

	/// <summary>
	/// Updates the current profile from the running game, copies it into Core.profiles by id, then
	/// rewrites the profiles file. Core.currentProfile must be non-null, because the id comparison
	/// dereferences it even when no WorldGenerator exists.
	/// </summary>
	public void saveGameProfiles()
	{
		// Active and day are refreshed only when a world generator exists; otherwise the stored
		// values are written unchanged.
		if (Core.WorldGenerator != null) {
			Core.currentProfile.Active = true;
			Core.currentProfile.day = Core.Controller.day;
		}
		for (int i = 0; i < Core.profiles.Count; i++) {
			if (Core.profiles [i].id == Core.currentProfile.id) {
				Core.profiles [i] = Core.currentProfile;
			}
		}
		saveProfilesFile();
	}

    /// <summary>
    /// Assigns ids to static objects first, then dynamic ones.
    /// </summary>
    public void assignUniqueIds()
    {
        assignUniqueIds(staticObjects);
        assignUniqueIds(dynamicObjects);
    }

    /// <summary>
    /// Calls assignUniqueId(-1) on each non-null entry's SaveableObject; loadObj instead passes the
    /// id read from the file. Entries without the component are skipped and only reported when test
    /// messages are on.
    /// </summary>
    public void assignUniqueIds(List<Transform> objectsToAssign)
    {
        for (int i = 0; i < objectsToAssign.Count; i++)
        {
            if (objectsToAssign[i] != null)
            {
                SaveableObject saveableObjectComponent;
                saveableObjectComponent = objectsToAssign[i].GetComponent<SaveableObject>();
                if (saveableObjectComponent != null)
                {
                    saveableObjectComponent.assignUniqueId(-1);
                }
                else
                {
                    if (Core.displayTestMessages) UnityEngine.Debug.LogError("No saveableObj", objectsToAssign[i]);
                }
            }
        }
    }

    /// <summary>
    /// Persists the unique-id counter inside the dynamic save. Json.NET builds it through the
    /// parameterless constructor when reading, then Load copies the value back with loadValues.
    /// </summary>
    public class SaveState
    {
        public int currentUniqueID;

        public SaveState()
        {
        }

        public SaveState(SaveManager saveManager)
        {
            currentUniqueID = saveManager.currentUniqueID;
        }

        public void loadValues(SaveManager saveManager)
        {
            saveManager.currentUniqueID = currentUniqueID;
        }
    }

    /// <summary>
    /// Shape of the dynamic file. Save writes the properties by hand, so each written property name
    /// must equal a field name here for Load's JsonConvert.DeserializeObject to fill it. A renamed
    /// field silently comes back null.
    /// </summary>
    public class DynamicSave
    {
        public SaveManager.SaveState saveMS;
        public Player.SaveState pS;
        public Inventory.SaveState iS;
        public Inventory.SaveState hS;
        public Controller.SaveState cnS;
        public Dreams.SaveState drS;
        public OutsideLocations.SaveState outS;
        public Rain.SaveState raS;
        public Flags.SaveState flaS;
        public Journal.SaveState joS;
        public Events.SaveState evS;
        public RandomNumberGenerator.SaveState numS;
        public Map.SaveState mapS;
        public CharacterSpawner.SaveState chspS;
        public WorldGenerator.SaveState worldGenS;
        public WorldGrid.SaveState gridS;
        public NightScenarios.SaveState nightScenS;

        public List<SavedObj> savedObjs = new List<SavedObj>();
    }

    /// <summary>
    /// Shape of the static file. saveStatic writes graph, bigBiomeStates and savedObjs but not the
    /// version fields, so after loading those two stay 0.
    /// </summary>
    public class StaticSave
    {
        public int majorVersion;
        public int minorVersion;
        /// <summary>
        /// Pathfinding graph bytes. Json.NET writes a byte array as a base64 string and reads it
        /// back the same way.
        /// </summary>
        public Byte[] graph;
        public WorldGenerator.BigBiomeStates bigBiomeStates;
        public List<SavedObj> savedObjs = new List<SavedObj>();
    }

    /// <summary>
    /// One saved GameObject: identity, parent link, flags, transform and an optional state per
    /// supported component. A state field is null when the object lacks that component, and save
    /// leaves null states out of the JSON.
    /// </summary>
    [Serializable]
    public class SavedObj
    {
        public string Name;

        /// <summary>
        /// Unique id taken from the object's SaveableObject. loadObj hands it back to
        /// assignUniqueId so references by id still resolve.
        /// </summary>
        public int ID;
        /// <summary>
        /// Parent's unique id, or -1 when there is no parent. Load uses it to reattach the object
        /// through uniqueIdDict.
        /// </summary>
        public int pID = -1;

        public bool Active;
        public bool rendererDisabled;
        public bool cull;
        /// <summary>
        /// World position as three floats, rotation as four, local scale as three. The position is
        /// world space, while scale is local.
        /// </summary>
        public float[] p = new float[3];
        public float[] r = new float[4];
        public float[] s = new float[3];

        public Door.SaveState doorS;
        public Window.SaveState wS;
        public Inventory.SaveState invS;
        public InventoryRandom.SaveState invRS;
        public Item.SaveState itS;
        public Character.SaveState chS;
        public CharacterEffects.SaveState chEffS;
        public Location.SaveState lS;
        public Trigger.SaveState trS;
        public Generator.SaveState genS;
        public NPC.SaveState npcS;
        public CharacterDialogue.SaveState chdS;
        public GameEvents.SaveState evS;
        public EventTriggers.SaveState evTsS;
        public Locked.SaveState lockS;
        public CharacterSpawnPoint.SaveState charSpawnS;
        public MapElement.SaveState mapElS;
        public Waypoint.SaveState waypS;
        public InteractiveItem.SaveState intItemS;
        public Parallax.SaveState paraS;
        public Padlock.SaveState padlS;
        public Lure.SaveState lurS;
        public ThrownItem.SaveState thrownS;
        public SavedComponents.SaveState savCsS;
        public BoxColliderState boxC;

        /// <summary>
        /// Center, size and trigger flag of a BoxCollider. It is recorded only for objects that
        /// carry a Location and a BoxCollider.
        /// </summary>
        public class BoxColliderState
        {
            public float x;
            public float y;
            public float z;
            public float sX;
            public float sY;
            public float sZ;
            public bool t;

            public BoxColliderState()
            {

            }

            /// <summary>
            /// Copies the collider's center and size vectors component by component, plus
            /// isTrigger.
            /// </summary>
            public BoxColliderState(BoxCollider boxCollider)
            {
                Vector3 bCenter = boxCollider.center;
                x = bCenter.x;
                y = bCenter.y;
                z = bCenter.z;

                Vector3 bSize = boxCollider.size;
                sX = bSize.x;
                sY = bSize.y;
                sZ = bSize.z;

                t = boxCollider.isTrigger;

            }

            /// <summary>
            /// Adds and configures a BoxCollider only when the object has none. If one already
            /// exists, it is left untouched and an error is logged.
            /// </summary>
            public void loadValues(GameObject GO)
            {
                BoxCollider boxCollider = GO.GetComponent<BoxCollider>();
                if (boxCollider == null)
                {
                    boxCollider = GO.AddComponent<BoxCollider>();
                    boxCollider.isTrigger = t;
                    boxCollider.center = new Vector3(x, y, z);
                    boxCollider.size = new Vector3(sX, sY, sZ);
                }
                else
                {
                    UnityEngine.Debug.LogError("BoxCollider juz jest w GO. Na pewno powinien byc zapisany?", GO);
                }
            }
        }

        /// <summary>
        /// Parameterless constructor used when Json.NET reads records from the save files.
        /// </summary>
        public SavedObj()
        {

        }

        /// <summary>
        /// Captures a live object immediately; the save methods use this form for every listed
        /// object.
        /// </summary>
        public SavedObj(GameObject Obj)
        {
            StoreObject(Obj);
        }

        /// <summary>
        /// Captures id, parent id, transform and each supported component's state. A parent without
        /// SaveableObject leaves pID at -1; with no SaveableObject, the Active read below throws.
        /// </summary>
        public void StoreObject(GameObject Obj)
        {
            // The id is read only when SaveableObject is present; otherwise an error naming the
            // object is logged and ID stays 0.
            SaveableObject saveableComp = Obj.GetComponent<SaveableObject>();
            if (saveableComp != null)
            {
                ID = saveableComp.uniqueId;
            }
            else
            {
                UnityEngine.Debug.LogError("No SaveableObject on " + Obj.name, Obj);
            }

            if (Obj.transform.parent != null)
            {
                SaveableObject pSaveableComp = Obj.transform.parent.GetComponent<SaveableObject>();
                if (pSaveableComp != null)
                {
                    pID = pSaveableComp.uniqueId;
                }
            }
            else
            {
                pID = -1;
            }

            Name = Obj.name;
            Active = saveableComp.Active;
            // The flag is only ever raised here, so on a freshly built record it is false unless a
            // Renderer exists and is disabled.
            if (saveableComp.GetComponent<Renderer>() != null && saveableComp.GetComponent<Renderer>().enabled == false)
            {
                rendererDisabled = true;
            }
            // Records only that a CullableObject is present. loadObj adds one back and takes its
            // size from the Location state, if there is one.
            if (Obj.GetComponent<CullableObject>())
            {
                cull = true;
            }
            // Helpers converts the vectors and quaternion to plain float arrays so they serialize
            // as JSON arrays.
            p = Helpers.toSimpleVect3(Obj.transform.position);
            r = Helpers.toSimpleRot(Obj.transform.rotation);
            s = Helpers.toSimpleVect3(Obj.transform.localScale);

            bool goHasCollider = false;

            Door door = Obj.GetComponent<Door>();
            if (door != null)
            {
                doorS = new Door.SaveState(door);
            }

            // Each child Window overwrites wS, so with several child windows the last one visited
            // is kept. loadComponents later applies that single state to every child window.
            foreach (Transform child in Obj.transform)
            {
                Window window = child.GetComponent<Window>();
                if (window != null)
                {
                    wS = new Window.SaveState(window);
                }
            }

            Inventory inventory = Obj.GetComponent<Inventory>();
            if (inventory != null)
            {
                invS = new Inventory.SaveState(inventory);
                // InventoryRandom state is captured only for objects that also have an Inventory,
                // and is restored under the same condition.
                InventoryRandom invR = Obj.GetComponent<InventoryRandom>();
                if (invR != null)
                {
                    invRS = new InventoryRandom.SaveState(invR);
                }
            }

            Item item = Obj.GetComponent<Item>();
            if (item != null)
            {
                itS = new Item.SaveState(item);
            }

            Character ch = Obj.GetComponent<Character>();
            if (ch != null)
            {
                chS = new Character.SaveState(ch);
            }

            CharacterEffects chEff = Obj.GetComponent<CharacterEffects>();
            if (chEff != null)
            {
                chEffS = new CharacterEffects.SaveState(chEff);
            }

            Location location = Obj.GetComponent<Location>();
            if (location != null)
            {
                // A box collider is saved only for Locations that have one.
                if (location.GetComponent<BoxCollider>() != null)
                {
                    goHasCollider = true;
                }

                lS = new Location.SaveState(location);
            }

            Trigger trigger = Obj.GetComponent<Trigger>();
            if (trigger != null)
            {
                trS = new Trigger.SaveState(trigger);
            }

            Generator gen = Obj.GetComponent<Generator>();
            if (gen != null)
            {
                genS = new Generator.SaveState(gen);
            }

            NPC npc = Obj.GetComponent<NPC>();
            if (npc != null)
            {
                npcS = new NPC.SaveState(npc);
                // The dialogue state comes from the NPC's characterDialogue reference, which is
                // not necessarily a component on this object.
                CharacterDialogue chDi = npc.characterDialogue;
                if (chDi != null)
                {
                    chdS = new CharacterDialogue.SaveState(chDi);
                }
            }

            GameEvents gEv = Obj.GetComponent<GameEvents>();
            if (gEv != null)
            {
                evS = new GameEvents.SaveState(gEv);
            }

            EventTriggers evTS = Obj.GetComponent<EventTriggers>();
            if (evTS != null)
            {
                evTsS = new EventTriggers.SaveState(evTS);
            }

            Locked locked = Obj.GetComponent<Locked>();
            if (locked != null)
            {
                lockS = new Locked.SaveState(locked);
            }

            CharacterSpawnPoint charSpawn = Obj.GetComponent<CharacterSpawnPoint>();
            if (charSpawn != null)
            {
                charSpawnS = new CharacterSpawnPoint.SaveState(charSpawn);
            }

            MapElement mapEl = Obj.GetComponent<MapElement>();
            if (mapEl != null)
            {
                mapElS = new MapElement.SaveState(mapEl);
            }

            Waypoint waypoint = Obj.GetComponent<Waypoint>();
            if (waypoint != null)
            {
                waypS = new Waypoint.SaveState(waypoint);
            }

            InteractiveItem intItem = Obj.GetComponent<InteractiveItem>();
            if (intItem != null)
            {
                intItemS = new InteractiveItem.SaveState(intItem);
            }
            Parallax parallax = Obj.GetComponent<Parallax>();
            if (parallax != null)
            {
                paraS = new Parallax.SaveState(parallax);
            }

            Padlock padlock = Obj.GetComponent<Padlock>();
            if (padlock != null)
            {
                padlS = new Padlock.SaveState(padlock);
            }

            Lure lure = Obj.GetComponent<Lure>();
            if (lure != null)
            {
                lurS = new Lure.SaveState(lure);
            }

            ThrownItem thItem = Obj.GetComponent<ThrownItem>();
            if (thItem != null)
            {
                thrownS = new ThrownItem.SaveState(thItem);
            }

            SavedComponents savedComps = Obj.GetComponent<SavedComponents>();
            if (savedComps != null)
            {
                savCsS = new SavedComponents.SaveState(savedComps);
            }

            // Set only inside the Location branch, so objects without a Location never store a
            // collider.
            if (goHasCollider)
            {
                boxC = new BoxColliderState(Obj.GetComponent<BoxCollider>());
            }

        }

        /// <summary>
        /// Writes this record as one JSON object by hand. False flags and null states are left out,
        /// and on reading, missing properties keep their defaults (false or null). Each property
        /// name written must match the field name, since Load reads records back with plain
        /// deserialization.
        /// </summary>
        public void save(JsonSerializer serializer, JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Name");
            writer.WriteValue(Name);
            writer.WritePropertyName("ID");
            writer.WriteValue(ID);
            writer.WritePropertyName("pID");
            writer.WriteValue(pID);
            writer.WritePropertyName("Active");
            writer.WriteValue(Active);
            if (rendererDisabled)
            {
                writer.WritePropertyName("rendererDisabled");
                writer.WriteValue(rendererDisabled);
            }
            if (cull)
            {
                writer.WritePropertyName("cull");
                writer.WriteValue(cull);
            }
            // Arrays are written value by value. A record built through StoreObject carries three,
            // four and three floats.
            writer.WritePropertyName("p");
            writer.WriteStartArray();
            foreach (float v in p)
            {
                writer.WriteValue(v);
            }
            writer.WriteEndArray();

            writer.WritePropertyName("r");
            writer.WriteStartArray();
            foreach (float v in r)
            {
                writer.WriteValue(v);
            }
            writer.WriteEndArray();

            writer.WritePropertyName("s");
            writer.WriteStartArray();
            foreach (float v in s)
            {
                writer.WriteValue(v);
            }
            writer.WriteEndArray();

            if (doorS != null)
            {
                writer.WritePropertyName("doorS");
                serializer.Serialize(writer, doorS);
            }
            if (invS != null)
            {
                writer.WritePropertyName("invS");
                serializer.Serialize(writer, invS);
            }
            if (invRS != null)
            {
                writer.WritePropertyName("invRS");
                serializer.Serialize(writer, invRS);
            }
            if (itS != null)
            {
                writer.WritePropertyName("itS");
                serializer.Serialize(writer, itS);
            }
            if (chS != null)
            {
                writer.WritePropertyName("chS");
                serializer.Serialize(writer, chS);
            }
            if (chEffS != null)
            {
                writer.WritePropertyName("chEffS");
                serializer.Serialize(writer, chEffS);
            }
            if (lS != null)
            {
                writer.WritePropertyName("lS");
                serializer.Serialize(writer, lS);
            }
            if (wS != null)
            {
                writer.WritePropertyName("wS");
                serializer.Serialize(writer, wS);
            }
            if (trS != null)
            {
                writer.WritePropertyName("trS");
                serializer.Serialize(writer, trS);
            }
            if (genS != null)
            {
                writer.WritePropertyName("genS");
                serializer.Serialize(writer, genS);
            }
            // Dialogue state is written only inside the NPC branch, so a chdS without an npcS is
            // dropped from the file.
            if (npcS != null)
            {
                writer.WritePropertyName("npcS");
                serializer.Serialize(writer, npcS);
                if (chdS != null)
                {
                    writer.WritePropertyName("chdS");
                    serializer.Serialize(writer, chdS);
                }
            }
            if (evS != null)
            {
                writer.WritePropertyName("evS");
                serializer.Serialize(writer, evS);
            }
            if (evTsS != null)
            {
                writer.WritePropertyName("evTsS");
                serializer.Serialize(writer, evTsS);
            }
            if (lockS != null)
            {
                writer.WritePropertyName("lockS");
                serializer.Serialize(writer, lockS);
            }
            if (charSpawnS != null)
            {
                writer.WritePropertyName("charSpawnS");
                serializer.Serialize(writer, charSpawnS);
            }
            if (mapElS != null)
            {
                writer.WritePropertyName("mapElS");
                serializer.Serialize(writer, mapElS);
            }
            if (waypS != null)
            {
                writer.WritePropertyName("waypS");
                serializer.Serialize(writer, waypS);
            }
            if (intItemS != null)
            {
                writer.WritePropertyName("intItemS");
                serializer.Serialize(writer, intItemS);
            }
            if (paraS != null)
            {
                writer.WritePropertyName("paraS");
                serializer.Serialize(writer, paraS);
            }
            if (padlS != null)
            {
                writer.WritePropertyName("padlS");
                serializer.Serialize(writer, padlS);
            }
            if (lurS != null)
            {
                writer.WritePropertyName("lurS");
                serializer.Serialize(writer, lurS);
            }
            if (thrownS != null)
            {
                writer.WritePropertyName("thrownS");
                serializer.Serialize(writer, thrownS);
            }
            if (savCsS != null)
            {
                writer.WritePropertyName("savCsS");
                serializer.Serialize(writer, savCsS);
            }
            if (boxC != null)
            {
                writer.WritePropertyName("boxC");
                serializer.Serialize(writer, boxC);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Applies stored component states to a freshly created object. For SavedComponents,
        /// EventTriggers, Locked, MapElement, Padlock, Location and BoxCollider, missing components
        /// are added. For the other states, a missing component is logged and that state is
        /// skipped. Load calls this after reparenting, so parent-dependent values see the final
        /// hierarchy.
        /// </summary>
        public void loadComponents(GameObject GO, SaveManager saveManager)
        {
            if (savCsS != null)
            {
                SavedComponents savComp = GO.GetComponent<SavedComponents>();
                if (savComp == null)
                {
                    savComp = GO.AddComponent<SavedComponents>();
                }
                savCsS.loadValues(savComp);
            }
            if (doorS != null)
            {
                Door door = GO.GetComponent<Door>();
                if (door != null)
                {
                    doorS.loadValues(door);
                }
            }

            // The one stored window state is applied to every child carrying a Window.
            if (wS != null)
            {
                foreach (Transform child in GO.transform)
                {
                    Window window = child.GetComponent<Window>();
                    if (window != null)
                    {
                        wS.loadValues(window);
                    }
                }
            }

            // InventoryRandom is restored only after its Inventory, and only when the Inventory
            // exists.
            if (invS != null)
            {
                Inventory inventory = GO.GetComponent<Inventory>();
                if (inventory != null)
                {
                    invS.loadValues(inventory);
                    if (invRS != null)
                    {
                        InventoryRandom invR = GO.GetComponent<InventoryRandom>();
                        if (invR != null)
                        {
                            invRS.loadValues(invR);
                        }
                    }
                }
                else
                {
                    if (Core.displayTestMessages) UnityEngine.Debug.LogError("No inventory while loading", GO);
                }
            }

            // A missing Item is reported only when the record has no character state. When chS is
            // present, the Item state is skipped silently.
            if (itS != null)
            {
                Item item = GO.GetComponent<Item>();
                if (item == null)
                {
                    if (chS == null)
                    {
                        UnityEngine.Debug.LogError("no item", GO);
                    }
                }
                else
                {
                    itS.loadValues(item);
                }
            }

            if (chS != null)
            {
                Character ch = GO.GetComponent<Character>();
                if (ch == null)
                {
                    UnityEngine.Debug.LogError("no character", GO);
                }
                else
                {
                    chS.loadValues(ch);
                }
            }

            if (chEffS != null)
            {
                CharacterEffects chEff = GO.GetComponent<CharacterEffects>();
                if (chEff == null)
                {
                    UnityEngine.Debug.LogError("no characterEffects", GO);
                }
                else
                {
                    chEffS.loadValues(chEff);
                }
            }

            // A new Location component is added on every load rather than looked up. Each one is
            // queued in loadedLocations so initLocations can run its setup later.
            if (lS != null)
            {
                Location location = GO.AddComponent<Location>();
                if (location == null)
                {
                    UnityEngine.Debug.LogError("no location", GO);
                }
                else
                {
                    lS.loadValues(location);
                    saveManager.loadedLocations.Add(location);
                }
            }

            if (trS != null)
            {
                Trigger trigger = GO.GetComponent<Trigger>();
                if (trigger == null)
                {
                    UnityEngine.Debug.LogError("no trigger", GO);
                }
                else
                {
                    trS.loadValues(trigger);
                }
            }

            if (genS != null)
            {
                Generator gen = GO.GetComponent<Generator>();
                if (gen == null)
                {
                    UnityEngine.Debug.LogError("no generator", GO);
                }
                else
                {
                    genS.loadValues(gen);
                }
            }

            // NPC state and dialogue state are handled separately. Dialogue needs the NPC found
            // here, and each missing piece logs its own error.
            if (npcS != null)
            {
                NPC npc = GO.GetComponent<NPC>();
                if (npc == null)
                {
                    UnityEngine.Debug.LogError("no NPC", GO);
                }
                else
                {
                    npcS.loadValues(npc);
                }
                if (chdS != null)
                {
                    if (npc != null)
                    {
                        CharacterDialogue charDi = npc.characterDialogue;
                        if (charDi == null)
                        {
                            UnityEngine.Debug.LogError("No characterDialogue", GO);
                        }
                        else
                        {
                            chdS.loadValues(charDi);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("No npc", GO);
                    }
                }
            }

            // A missing GameEvents component is logged as an info message, not as an error.
            if (evS != null)
            {
                GameEvents gEv = GO.GetComponent<GameEvents>();
                if (gEv == null)
                {
                    UnityEngine.Debug.Log("no gameEvents", GO);
                }
                else
                {
                    evS.loadValues(gEv);
                }
            }

            if (evTsS != null)
            {
                EventTriggers evTS = GO.GetComponent<EventTriggers>();
                if (evTS == null)
                {
                    evTS = GO.AddComponent<EventTriggers>();
                }
                evTsS.loadValues(evTS);
            }

            if (lockS != null)
            {
                Locked lockd = GO.GetComponent<Locked>();
                if (lockd == null)
                {
                    lockd = GO.AddComponent<Locked>();
                }
                lockS.loadValues(lockd);
            }

            if (charSpawnS != null)
            {
                CharacterSpawnPoint charSpawn = GO.GetComponent<CharacterSpawnPoint>();
                if (charSpawn == null)
                {
                    UnityEngine.Debug.LogError("no spawnPoint", GO);
                }
                else
                {
                    charSpawnS.loadValues(charSpawn);
                }
            }

            if (mapElS != null)
            {
                MapElement mapEl = GO.GetComponent<MapElement>();
                if (mapEl == null)
                {
                    mapEl = GO.AddComponent<MapElement>();
                }
                mapElS.loadValues(mapEl);
            }

            if (waypS != null)
            {
                Waypoint waypoint = GO.GetComponent<Waypoint>();
                if (waypoint == null)
                {
                    UnityEngine.Debug.LogError("no waypoint", GO);
                }
                else
                {
                    waypS.loadValues(waypoint);
                }
            }

            if (intItemS != null)
            {
                InteractiveItem intItem = GO.GetComponent<InteractiveItem>();
                if (intItem == null)
                {
                    UnityEngine.Debug.LogError("no InteractiveItem", GO);
                }
                else
                {
                    intItemS.loadValues(intItem);
                }
            }

            if (paraS != null)
            {
                Parallax para = GO.GetComponent<Parallax>();
                if (para == null)
                {
                    UnityEngine.Debug.LogError("no parallax", GO);
                }
                else
                {
                    paraS.loadValues(para);
                }
            }

            if (padlS != null)
            {
                Padlock padlock = GO.GetComponent<Padlock>();
                if (padlock == null)
                {
                    padlock = GO.AddComponent<Padlock>();
                }
                padlS.loadValues(padlock);
            }

            if (lurS != null)
            {
                Lure lur = GO.GetComponent<Lure>();
                if (lur == null)
                {
                    UnityEngine.Debug.LogError("no lure", GO);
                }
                else
                {
                    lurS.loadValues(lur);
                }
            }

            if (thrownS != null)
            {
                ThrownItem thItem = GO.GetComponent<ThrownItem>();
                if(thItem == null)
                {
                    UnityEngine.Debug.LogError("no thrownItem", GO);
                }
                else
                {
                    thrownS.loadValues(thItem);
                }
            }

            // The collider is restored last, and only added when the object has none.
            if (boxC != null)
            {
                boxC.loadValues(GO);
            }
        }
    }

    public void savePlayer()
    {
    }

    /// <summary>
    /// Writes the static file: it assigns ids to static objects, serializes the pathfinding graph
    /// including node data, captures biome states when a world generator exists, and records every
    /// non-null static object. The JSON is encrypted when doEncrypt is set.
    /// </summary>
    public void saveStatic()
    {
        if (Core.displayTestMessages) UnityEngine.Debug.Log("Save static");

        assignUniqueIds(staticObjects);

        StaticSave staticSave = new StaticSave();

        // Setting nodes to true makes SerializeGraphs include node data as well as graph settings,
        // so loading restores the graph's nodes without rebuilding them.
        Pathfinding.Serialization.SerializeSettings sSt = new Pathfinding.Serialization.SerializeSettings();
        sSt.nodes = true;
        staticSave.graph = AstarPath.active.astarData.SerializeGraphs(sSt);

        if (Core.WorldGenerator != null)
        {
            staticSave.bigBiomeStates = new WorldGenerator.BigBiomeStates(Core.WorldGenerator);
        }

        for (int i = 0; i < staticObjects.Count; i++)
        {
            if (staticObjects[i] != null)
            {
                staticSave.savedObjs.Add(new SavedObj(staticObjects[i].gameObject));
            }
        }

        string jsonString = string.Empty;

        JsonSerializer serializer = new JsonSerializer();
        using (StringWriter sw = new StringWriter())
        using (JsonTextWriter writer = new JsonTextWriter(sw))
        {
            // Property names written here match StaticSave fields, so Load can read the file with
            // plain deserialization.
            writer.Formatting = formatting;
            writer.WriteStartObject();
            writer.WritePropertyName("graph");

            serializer.Serialize(writer, staticSave.graph);

            writer.WritePropertyName("bigBiomeStates");
            serializer.Serialize(writer, staticSave.bigBiomeStates);

            saveObjs(serializer, writer, staticSave.savedObjs);
            writer.WriteEndObject();
            // StringWriter keeps its buffered text after Close, so ToString still returns the full
            // JSON.
            sw.Close();
            jsonString = sw.ToString();
        }

        if (doEncrypt)
        {
            jsonString = Encrypt(jsonString);
        }

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
        if (Core.initializedSteam)
        {
            Steamworks.SteamRemoteStorage.FileWrite(staticFile, bytes, bytes.Length);
        }
        else
        {
            File.WriteAllBytes(staticFile, bytes);
        }
        // Drops references to the graph bytes and the record list once they have been written.
        staticSave.graph = null;
        staticSave = null;
    }

    /// <summary>
    /// Wraps the records in a "savedObjs" JSON array, the field name both save classes use, and
    /// lets each record write itself.
    /// </summary>
    void saveObjs(JsonSerializer serializer, JsonWriter writer, List<SavedObj> savedObjs)
    {
        writer.WritePropertyName("savedObjs");
        writer.WriteStartArray();
        for (int i = 0; i < savedObjs.Count; i++)
        {
            savedObjs[i].save(serializer, writer);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes the dynamic save and, when needed, the static save. doJson picks JSON (optionally
    /// encrypted) over BSON, doSaveProfile also rewrites the profiles file, and force skips the
    /// daytime check. Three guards exit before anything is written: a "-noSave" command-line
    /// argument, night time without force, and a load in progress.
    /// </summary>
    public void Save(bool doJson, bool doSaveProfile = true, bool force = false)
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-noSave")
            {
                return;
            }
        }

        // Example: Save(true) at night returns here, but the debug Save button passes force true
        // and goes on.
        if (!Core.isDay() && !force)
        {
            return;
        }

        // Core.loadingGame is cleared only by the deferred step at the end of Load, so saves are
        // refused until that step runs.
        if (Core.loadingGame)
        {
            return;
        }

        if (Core.displayTestMessages) UnityEngine.Debug.Log("Saving");
        bool saveStatic = false;
        if (doSaveProfile)
        {
            saveGameProfiles();
        }
        lastTimeSaved = System.DateTime.Now;
        haveSaved = true;
        // This File.Exists check runs on both storage paths. Under Steam, dynamicFile is a
        // relative name, so it is resolved against the process's working directory.
        if (    File.Exists(dynamicFile))
        {
            File.Delete(dynamicFile);
        }

        // A missing static file triggers a full id pass over both lists, so static objects get ids
        // before they are written.
        if (Core.initializedSteam)
        {
            if (!Steamworks.SteamRemoteStorage.FileExists(staticFile))
            {
                saveStatic = true;
                assignUniqueIds();
            }
        }
        else
        {
            if (!File.Exists(staticFile))
            {
                saveStatic = true;
                assignUniqueIds();
            }
        }
        // A newly added outside location also forces a static rewrite. The flag is reset so the
        // next save does not repeat it.
        if (Core.outsideLocations != null)
        {
            if (Core.outsideLocations.addedNewLocation)
            {
                saveStatic = true;
                assignUniqueIds(staticObjects);
                Core.outsideLocations.addedNewLocation = false;
            }
        }

        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Dynamic objects get ids on every save, before any SavedObj reads uniqueId.
        assignUniqueIds(dynamicObjects);

        // Global states are captured from Core singletons. Each one passed here must exist,
        // because the SaveState constructors receive it directly.
        DynamicSave dynamicSave = new DynamicSave();
        dynamicSave.saveMS = new SaveManager.SaveState(this);
        dynamicSave.pS = new Player.SaveState(Core.Player);
        dynamicSave.iS = new Inventory.SaveState(Core.Inventory);
        dynamicSave.hS = new Inventory.SaveState(Core.Hotbar);
        dynamicSave.cnS = new Controller.SaveState(Core.Controller);
        dynamicSave.drS = new Dreams.SaveState(Core.dreams);
        dynamicSave.outS = new OutsideLocations.SaveState(Core.outsideLocations);
        dynamicSave.raS = new Rain.SaveState(Core.rain);
        dynamicSave.flaS = new Flags.SaveState(Core.flags);
        dynamicSave.joS = new Journal.SaveState(Core.UI.journal);
        dynamicSave.numS = new RandomNumberGenerator.SaveState(Core.randomNumberGenerator);
        dynamicSave.evS = new Events.SaveState(Core.events);
        dynamicSave.chspS = new CharacterSpawner.SaveState(Core.CharacterSpawner);
        // Without a WorldGenerator these two stay null and are written as JSON nulls. Load only
        // reads them when a WorldGenerator exists.
        if (Core.WorldGenerator != null)
        {
            dynamicSave.worldGenS = new WorldGenerator.SaveState(Core.WorldGenerator);
            dynamicSave.gridS = new WorldGrid.SaveState(Core.WorldGenerator);
        }
        dynamicSave.mapS = new Map.SaveState(Core.Map);
        dynamicSave.nightScenS = new NightScenarios.SaveState(Core.nightScenarios);

        for (int i = 0; i < dynamicObjects.Count; i++)
        {
            if (dynamicObjects[i] != null)
            {
                dynamicSave.savedObjs.Add(new SavedObj(dynamicObjects[i].gameObject));
            }
        }

        if (doJson)
        {
            string jsonString = string.Empty;

            JsonSerializer serializer = new JsonSerializer();
            using (StringWriter stringWriter = new StringWriter())
            using (JsonTextWriter writer = new JsonTextWriter(stringWriter))
            {
                // The property names written must match DynamicSave's fields exactly, because Load
                // deserializes the file straight into that class.
                writer.Formatting = formatting;
                writer.WriteStartObject();
                writer.WritePropertyName("saveMS");
                serializer.Serialize(writer, dynamicSave.saveMS);

                writer.WritePropertyName("pS");
                serializer.Serialize(writer, dynamicSave.pS);
                writer.WritePropertyName("iS");
                serializer.Serialize(writer, dynamicSave.iS);
                writer.WritePropertyName("hS");
                serializer.Serialize(writer, dynamicSave.hS);
                writer.WritePropertyName("cnS");
                serializer.Serialize(writer, dynamicSave.cnS);
                writer.WritePropertyName("drS");
                serializer.Serialize(writer, dynamicSave.drS);
                writer.WritePropertyName("outS");
                serializer.Serialize(writer, dynamicSave.outS);
                writer.WritePropertyName("raS");
                serializer.Serialize(writer, dynamicSave.raS);
                writer.WritePropertyName("flaS");
                serializer.Serialize(writer, dynamicSave.flaS);
                writer.WritePropertyName("joS");
                serializer.Serialize(writer, dynamicSave.joS);
                writer.WritePropertyName("numS");
                serializer.Serialize(writer, dynamicSave.numS);
                writer.WritePropertyName("evS");
                serializer.Serialize(writer, dynamicSave.evS);
                writer.WritePropertyName("chspS");
                serializer.Serialize(writer, dynamicSave.chspS);
                writer.WritePropertyName("worldGenS");
                serializer.Serialize(writer, dynamicSave.worldGenS);
                writer.WritePropertyName("gridS");
                serializer.Serialize(writer, dynamicSave.gridS);
                writer.WritePropertyName("mapS");
                serializer.Serialize(writer, dynamicSave.mapS);
                writer.WritePropertyName("nightScenS");
                serializer.Serialize(writer, dynamicSave.nightScenS);

                saveObjs(serializer, writer, dynamicSave.savedObjs);
                writer.WriteEndObject();
                stringWriter.Close();
                jsonString = stringWriter.ToString();
            }

            if (doEncrypt)
            {
                jsonString = Encrypt(jsonString);
            }

            // The buffer is sized with GetByteCount first, so multi-byte UTF-8 characters fit
            // without a resize.
            byte[] bytes = new byte[System.Text.Encoding.UTF8.GetByteCount(jsonString)];
            System.Text.Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, bytes, 0);
            if (Core.initializedSteam)
            {
                Steamworks.SteamRemoteStorage.FileWrite(dynamicFile, bytes, bytes.Length);
            }
            else
            {
                File.WriteAllBytes(dynamicFile, bytes);
            }
            // The static file is written after the dynamic one, and only on the JSON path.
            if (saveStatic)
            {
                this.saveStatic();
            }
        }
        else
        {
            // The BSON branch writes the whole DynamicSave straight to a local file, without
            // encryption, Steam storage or a static save. Load parses files only when its own
            // doJson is true.
            using (Stream stream = new FileStream(dynamicFile, FileMode.Create))
            {
                JsonSerializer serializer = new JsonSerializer();
                Newtonsoft.Json.Bson.BsonWriter writer = new Newtonsoft.Json.Bson.BsonWriter(stream);
                serializer.Serialize(writer, dynamicSave);
            }
        }

        sw.Stop();
        // Forces a collection to reclaim the temporary strings and byte arrays built during
        // serialization.
        GC.Collect();

        Core.UI.showSavingIndicator();

        if (Core.displayTestMessages) UnityEngine.Debug.Log("Save Time: "  + sw.ElapsedMilliseconds);

        if (onSaved != null) onSaved();
    }

    /// <summary>
    /// Loads only player, inventory and hotbar from the local playerStateFile. Index 0 is the
    /// player state, 1 the inventory and 2 the hotbar, each stored as a nested JSON string. Fewer
    /// than three entries makes the indexing throw.
    /// </summary>
    public void loadPlayer()
    {
        string[] playerD = JsonConvert.DeserializeObject<string[]>(File.ReadAllText(playerStateFile));
        Player.SaveState pD = JsonConvert.DeserializeObject<Player.SaveState>(playerD[0]);
        pD.loadValues(true);
        Inventory.SaveState iS = JsonConvert.DeserializeObject<Inventory.SaveState>(playerD[1]);
        iS.loadValues(Core.Inventory);
        Inventory.SaveState hS = JsonConvert.DeserializeObject<Inventory.SaveState>(playerD[2]);
        hS.loadValues(Core.Hotbar);
    }

	/// <summary>
	/// Restores only the pathfinding graph from the local static file. The text is decrypted
	/// whatever doEncrypt says.
	/// </summary>
	public void loadGraph()
	{
		string fileToUse = Decrypt(System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(staticFile)));
		StaticSave sS = JsonConvert.DeserializeObject<StaticSave>(fileToUse);
		AstarPath.active.astarData.DeserializeGraphs(sS.graph);
	}

    /// <summary>
    /// Rebuilds the world from the current profile's two files. Order matters. It first kills
    /// tweens and clears id maps, then restores the graph and global states. Next it creates static
    /// then dynamic objects and reparents them by pID before applying component states. Late global
    /// states follow, and final location and grid setup is deferred.
    /// </summary>
    public void Load(bool doJson)
    {

        UnityEngine.Debug.Log("Load game ver " + Core.currentProfile.majorVersion + "." + Core.currentProfile.minorVersion);

        Stopwatch sw = new Stopwatch();
        sw.Start();
        haveSaved = true;
        lastTimeSaved = System.DateTime.Now;

        // With false, every running tween is killed without being completed first.
        DOTween.KillAll(false);

        // Unity destroys the old chunk root at the end of the frame, not immediately.
        Destroy(GameObject.Find("WorldChunks"));

        // Old ids and static entries are cleared so ids from the file do not collide with the
        // previous scene's.
        staticObjects.Clear();
        uniqueIdDict.Clear();
        uniqueIdList.Clear();

        DynamicSave dS = null;
        StaticSave sS = null;

        string jsonStringD = string.Empty;
        string jsonStringS = string.Empty;
        // One-byte placeholders. When doJson is false nothing is read, dS and sS stay null, and
        // the corrupted-save branch returns.
        byte[] dynamicBytes = new byte[1];
        byte[] staticBytes = new byte[1];
        if (doJson)
        {
            if (Core.initializedSteam)
            {
                int size = Steamworks.SteamRemoteStorage.GetFileSize(dynamicFile);
                dynamicBytes = new byte[size];
                Steamworks.SteamRemoteStorage.FileRead(dynamicFile, dynamicBytes, size);

                int size2 = Steamworks.SteamRemoteStorage.GetFileSize(staticFile);
                staticBytes = new byte[size2];
                Steamworks.SteamRemoteStorage.FileRead(staticFile, staticBytes, size2);
            }
            else
            {
                dynamicBytes = File.ReadAllBytes(dynamicFile);
                staticBytes = File.ReadAllBytes(staticFile);
            }
            if (doEncrypt)
            {
                jsonStringD = Decrypt(System.Text.Encoding.UTF8.GetString(dynamicBytes));
                jsonStringS = Decrypt(System.Text.Encoding.UTF8.GetString(staticBytes));
            }
            else
            {
                jsonStringD = System.Text.Encoding.UTF8.GetString(dynamicBytes);
                jsonStringS = System.Text.Encoding.UTF8.GetString(staticBytes);
            }
            dS = JsonConvert.DeserializeObject<DynamicSave>(jsonStringD);
            sS = JsonConvert.DeserializeObject<StaticSave>(jsonStringS);
        }

        // The graph is restored before the validity check, so a bad dynamic file still leaves the
        // saved graph in place.
        if (sS != null) AstarPath.active.astarData.DeserializeGraphs(sS.graph);

        // These dynamic states must be present. If any is missing, the method logs a corruption
        // error and returns before any object is created.
        if (sS != null && dS != null && dS.pS != null && dS.iS != null && dS.hS != null && dS.cnS != null && dS.raS != null && dS.flaS != null && dS.joS != null && dS.numS != null)
        {
            // The id counter is restored before objects are created with their saved ids.
            dS.saveMS.loadValues(Core.saveManager);

            if (Core.WorldGenerator != null)
            {
                // The grid state is applied before the biome states from the static file, and both
                // only with a WorldGenerator.
                dS.gridS.loadValues();
                sS.bigBiomeStates.loadValues(Core.WorldGenerator);
            }

            dS.pS.loadValues(false);
            dS.iS.loadValues(Core.Inventory);
            dS.hS.loadValues(Core.Hotbar);
            dS.cnS.loadValues(Core.Controller);
            dS.drS.loadValues(Core.dreams);
            dS.raS.loadValues(Core.rain);
            dS.flaS.loadValues(Core.flags);
            dS.joS.loadValues(Core.UI.journal);
            dS.numS.loadValues(Core.randomNumberGenerator);
            dS.evS.loadValues(Core.events);
            dS.nightScenS.loadValues(Core.nightScenarios);
            // Night scenarios are initialized only after their saved values are applied.
            Core.nightScenarios.initialize();
        }
        else
        {
            UnityEngine.Debug.LogError("SAVE FILE CORRUPTED!");
            return;
        }

        // Static objects are created before dynamic ones, so every potential parent id exists
        // before the reparenting pass below.
        loadObjs(sS.savedObjs, false);
        loadObjs(dS.savedObjs, true);

        // For an unmodified Dictionary, Keys and Values enumerate in matching order, so
        // ElementAt(i) on each returns the same pair.
        for (int i = 0; i < loadedObjects.Count; i++)
        {
            GameObject GO = loadedObjects.Values.ElementAt(i);
            if (GO != null)
            {
                SaveableObject savComp = GO.GetComponent<SaveableObject>();
                if (savComp != null)
                {
                    // Reparenting happens before components load, so each object's hierarchy is
                    // final when its states are applied.
                    if (savComp.pID != -1)
                    {
                        if (uniqueIdDict.ContainsKey(savComp.pID))
                        {
                            savComp.transform.parent = uniqueIdDict[savComp.pID];
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("pID " + savComp.pID + " not found in uniqueIdDict " + savComp.gameObject.name, savComp.gameObject);
                        }
                    }
                }
                SavedObj savedObj = loadedObjects.Keys.ElementAt(i);
                if (savedObj != null)
                {
                    savedObj.loadComponents(GO, this);
                }
            }
        }
        loadedObjects.Clear();

        // These states are applied after all objects exist and have their components restored,
        // because they may refer to loaded objects.
        dS.chspS.loadValues(Core.CharacterSpawner);
        dS.mapS.loadValues(Core.Map);
        dS.outS.loadValues(Core.outsideLocations);
        dS.pS.loadValues2();

        if (Core.WorldGenerator != null)
        {
            dS.worldGenS.loadValues(Core.WorldGenerator);
            dS.gridS.loadCullables();
        }

        sw.Stop();

        if (Core.displayTestMessages) UnityEngine.Debug.Log("Load Time: " + sw.ElapsedMilliseconds);

        // The remaining setup runs through Core.Controller.waitFramesAndRun with a count of 5. It
        // initializes loaded locations, registers grid objects and cullables, positions the grid
        // at the player and clears Core.loadingGame, which unblocks Save.
        Core.Controller.waitFramesAndRun(() => {

            initLocations();

            Core.WorldGrid.registerOnStartObjects();

            Core.WorldGrid.registerCullables();
            Core.WorldGrid.setGrid("World");
            Core.cullStuff();
            Core.WorldGrid.refreshPosition(Core.Player._transform.position, true, true);
            Core.Controller.fadeNonPlayerAudio(false, 2f);
            Core.loadingGame = false;
        }, 5);
    }

	/// <summary>
	/// Loads the prefab for a saved name from Resources/prefabs. It returns null when the name is
	/// unknown, nothing loads, or the asset is not a GameObject.
	/// </summary>
	public GameObject getPrefab (string _name)
	{
		if (prefabDictionary.ContainsKey (_name)) {
			UnityEngine.Object _obj = Resources.Load ("prefabs/"+prefabDictionary[_name]);
			if (_obj != null) {
				return _obj as GameObject;
			}
		}
		return null;
	}

    /// <summary>
    /// Recreates one saved object: from its prefab when the name is in prefabDictionary, otherwise
    /// as an empty GameObject at the saved pose. It registers the object as saveable, restores its
    /// id and parent id, records it in loadedObjects, and then applies the active, renderer and
    /// cull flags.
    /// </summary>
    private void loadObj(SavedObj savedObj, bool Dynamic)
    {
        string Name = savedObj.Name;

        Vector3 p = Helpers.fromSimpleVect3(savedObj.p);
        Quaternion r = Helpers.fromSimpleRot(savedObj.r);
        Vector3 s = Helpers.fromSimpleVect3(savedObj.s);

        GameObject newGO;
        if (prefabDictionary.ContainsKey(Name))
        {
            newGO = Core.AddPrefab(prefabDictionary[Name], p, r, null, true);
        }
        else
        {
            newGO = new GameObject(Name);
            newGO.transform.position = p;
            newGO.transform.rotation = r;
        }

        // Only the prefab branch can yield null here. The record is then skipped and never enters
        // loadedObjects, so its components are not restored.
        if (newGO == null)
        {
            UnityEngine.Debug.Log("Prefab " + Name + " not found!");
            return;
        }

        // Scale is applied only when it differs from both one and zero. Example: a saved (2,2,2)
        // is set, while (1,1,1) or (0,0,0) leaves the prefab's own scale.
        if (s != Vector3.one && s != Vector3.zero)
        {
            newGO.transform.localScale = s;
        }

        Core.addToSaveable(newGO, Dynamic, false);

        // Assumes addToSaveable leaves a SaveableObject on the object; the next line dereferences
        // it without a check.
        SaveableObject newSavComp = newGO.GetComponent<SaveableObject>();

        newSavComp.assignUniqueId(savedObj.ID);
        newSavComp.pID = savedObj.pID;

        loadedObjects.Add(savedObj, newGO);

        // Deactivation comes after registration and id assignment, so inactive objects are still
        // registered and mapped.
        if (!savedObj.Active)
        {
            newGO.SetActive(false);
        }
        if (savedObj.rendererDisabled)
        {
            if (newGO.GetComponent<Renderer>() != null)
            {
                newGO.GetComponent<Renderer>().enabled = false;
            }
        }

        // A CullableObject is added when missing. Its size comes from the Location state when one
        // was saved.
        if (savedObj.cull)
        {
            CullableObject cull = newGO.GetComponent<CullableObject>();
            if (cull == null)
            {
                cull = newGO.AddComponent<CullableObject>();
            }
            if (savedObj.lS != null)
            {
                cull.size = savedObj.lS.size;
            }
        }
    }
    /// <summary>
    /// Walks the records from last to first and calls unloadTextures on every index that is a
    /// multiple of 500, plus once at the end. Example: with 1200 records, it calls at i = 1000, 500
    /// and 0, then once more after the loop.
    /// </summary>
    private void loadObjs(List<SavedObj> savedObjs, bool Dynamic)
    {
        for (int i = savedObjs.Count - 1; i >= 0; i--)
        {
            if (i % 500 == 0)
            {
                Core.Controller.unloadTextures();
            }
            loadObj(savedObjs[i], Dynamic);
        }

        Core.Controller.unloadTextures();
    }
    /// <summary>
    /// Runs each loaded Location's setup and post-load object init in list order, then empties the
    /// list so a later load starts fresh.
    /// </summary>
    void initLocations()
    {
        for (int i = 0; i < loadedLocations.Count; i++)
        {
            loadedLocations[i].initializeStuff();

            loadedLocations[i].initObjectsAfterLoad();
        }
        loadedLocations.Clear();
    }

	/// <summary>
	/// Each call creates a new SimpleAES and returns the encrypted text that the save methods
	/// store.
	/// </summary>
	private string Encrypt(string clearText)
	{
		SimpleAES sS = new SimpleAES ();
		return sS.Encrypt (clearText);
	}

	/// <summary>
	/// Writes plaintext copies of the local dynamic, static and profiles files beside them, with
	/// "_decrypted" appended. Files that are absent are skipped. File.Delete does not throw when
	/// the old copy is missing.
	/// </summary>
	public void decryptSaves ()
	{
		if (File.Exists(dynamicFile)) {			
			string s = Decrypt (File.ReadAllText (dynamicFile));
			File.Delete (dynamicFile + "_decrypted");
			File.WriteAllText (dynamicFile + "_decrypted", s);
		}
		if (File.Exists(staticFile)) {
			string s = Decrypt (File.ReadAllText (staticFile));
			File.Delete (staticFile + "_decrypted");
			File.WriteAllText (staticFile + "_decrypted", s);
		}
		if (File.Exists(Application.persistentDataPath + "/profs.dat")) {
			string s = Decrypt (File.ReadAllText (Application.persistentDataPath + "/profs.dat"));
			File.Delete (Application.persistentDataPath + "/profs.dat_decrypted");
			File.WriteAllText (Application.persistentDataPath + "/profs.dat_decrypted", s);
		}
	}

	/// <summary>
	/// Each call creates a new SimpleAES. Any decryption exception is passed to the caller.
	/// </summary>
	private string Decrypt(string cipherText)
    {
        SimpleAES sS = new SimpleAES();
        return sS.Decrypt(cipherText);
    }

    private byte[] Decrypt(byte[] cipherBytes, int length = 0)
    {
        SimpleAES sS = new SimpleAES();
        return sS.Decrypt(cipherBytes);
    }

    /// <summary>
    /// Removes one profile's sav.dat and savs.dat from the local folder and, when Steam is
    /// initialized, from remote storage too. Example: profileId 2 deletes persistentDataPath +
    /// "/prof2/sav.dat" and the remote "prof2/sav.dat". savo.dat is left in place.
    /// </summary>
    public void deleteSave(int profileId) {
        

        if (Directory.Exists(Application.persistentDataPath + "/prof" + profileId))
        {
            if (File.Exists(Application.persistentDataPath + "/prof" + profileId + "/sav.dat"))
            {
                File.Delete(Application.persistentDataPath + "/prof" + profileId + "/sav.dat");
            }
            if (File.Exists(Application.persistentDataPath + "/prof" + profileId + "/savs.dat"))
            {
                File.Delete(Application.persistentDataPath + "/prof" + profileId + "/savs.dat");
            }
        }

        if (Core.initializedSteam)
        {
            if (Steamworks.SteamRemoteStorage.FileExists("prof" + profileId + "/sav.dat"))
            {
                Steamworks.SteamRemoteStorage.FileDelete("prof" + profileId + "/sav.dat");
            }
            if (Steamworks.SteamRemoteStorage.FileExists("prof" + profileId + "/savs.dat"))
            {
                Steamworks.SteamRemoteStorage.FileDelete("prof" + profileId + "/savs.dat");
            }
        }
    }

    /// <summary>
    /// Wipes profiles 1 to 5 and the local profiles file. Under Steam it also deletes the current
    /// profile's dynamic and static files and the profiles file from remote storage.
    /// updateFilePaths runs first, so those remote names match the current profile.
    /// </summary>
    public void deleteSaves()
    {
        UnityEngine.Debug.Log("deleteSaves");

        updateFilePaths();

        for (int i = 1; i <= 5; i ++)
        {
            deleteSave(i);
        }

        if (File.Exists(Application.persistentDataPath + "/profs.dat"))
        {
            File.Delete(Application.persistentDataPath + "/profs.dat");
        }

        if (Core.initializedSteam)
        {
            Steamworks.SteamRemoteStorage.FileDelete(dynamicFile);
            Steamworks.SteamRemoteStorage.FileDelete(staticFile);
            Steamworks.SteamRemoteStorage.FileDelete(profilesFile);
        }
    }

    /// <summary>
    /// Draws debug buttons in the bottom-right corner when debug mode is on, the UI is shown and
    /// showSaveUI is set. They stack upward from 40 pixels above the bottom, 20 pixels apart:
    /// Delete saves at height-40, Save at height-60, Load at height-80, Load Player at height-100
    /// and Save Player at height-120.
    /// </summary>
    private void OnGUI()
    {
        if (Core.debugMode && !Core.HideUI && showSaveUI)
        {
            int hM = 0;
            float yUl = Screen.height - 40;

            if (GUI.Button(new Rect(Screen.width - 100, yUl - hM * 20, 100, 20), "Delete saves"))
            {
                deleteSaves();
            }
            hM++;

            if (GUI.Button(new Rect(Screen.width - 100, yUl - hM * 20, 100, 20), "Save"))
            {
                // Passes force true, so this button saves at night too, though the "-noSave" and
                // loading guards still apply.
                this.Save(true, true, true);
            }
            hM++;

			if (GUI.Button(new Rect(Screen.width - 100, yUl - hM * 20, 100, 20), "Load"))
			{
                Core.UI.quickLoadGame();
			}
			hM ++;

			if (GUI.Button(new Rect(Screen.width - 100, yUl - hM * 20, 100, 20), "Load Player"))
			{
				loadPlayer();
			}
			hM ++;

			if (GUI.Button(new Rect(Screen.width - 100, yUl - hM * 20, 100, 20), "Save Player"))
			{
				savePlayer();
			}
		}
	}
}
