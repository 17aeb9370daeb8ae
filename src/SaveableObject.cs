/*
 * Registers each object with the save manager as either dynamic or static, and gives it a unique
 * ID on request. init runs its body only once, whether Start or another caller reaches it first;
 * it computes Dynamic and adds the transform to one of the two lists. assignUniqueId takes the
 * next value of a shared counter or a given ID, then records the transform in the save manager's
 * dictionary and list.
 */
using UnityEngine;

public class SaveableObject : MonoBehaviour {
    public string prefabName;
    public int uniqueId;
    public int pID;
	public bool Active=true;
	public bool assigned;
	public bool Dynamic;
	bool initialized = false;

    void Awake() {
      
	}

    /// <summary>
    /// Returns true when the Dynamic flag is already set or the object carries any of the listed
    /// components. Windows count only on direct children, and a Parallax counts only when its
    /// overrideTransform is set.
    /// </summary>
    bool isDynamic(){
		if (Dynamic)
			return true;
		Item item=GetComponent<Item> ();
		if(item!=null)
			return true;
		Inventory inventory = GetComponent<Inventory> ();
		if (inventory!=null)
			return true;
		Trigger trigger = GetComponent<Trigger> ();
		if (trigger!=null)
			return true;
		Character character = GetComponent<Character> ();
		if (character!=null)
			return true;
		CharacterEffects characterEffects = GetComponent<CharacterEffects> ();
		if (characterEffects!=null)
			return true;
		Location location = GetComponent<Location> ();
		if (location!=null)
			return true;
		Door door = GetComponent<Door> ();
		if (door!=null)
			return true;
		// Iterating a Transform visits only its immediate children, so a Window on a grandchild is
		// not seen.
		foreach(Transform child in transform){
			Window window=child.GetComponent<Window>();
			if(window!=null)
				return true;
		}
		Generator generator = GetComponent<Generator> ();
		if (generator!=null)
			return true;
		NPC npc = GetComponent<NPC> ();
		if (npc!=null)
			return true;
		CharacterDialogue characterDialogue = GetComponent<CharacterDialogue> ();
		if (characterDialogue!=null)
			return true;
		GameEvents gameEvents = GetComponent<GameEvents> ();
		if (gameEvents!=null)
			return true;
		EventTriggers eventTriggers = GetComponent<EventTriggers> ();
		if (eventTriggers!=null)
			return true;
		Parallax parallax = GetComponent<Parallax> ();
		if (parallax != null && parallax.overrideTransform != null)
			return true;
		InteractiveItem interactiveItem = GetComponent<InteractiveItem> ();
		if (interactiveItem != null)
			return true;
		Locked locked=GetComponent<Locked>();
		if(locked!=null)
			return true;
		CharacterSpawnPoint spawn = GetComponent<CharacterSpawnPoint> ();
		if(spawn!=null)
			return true;
		Waypoint waypoint = GetComponent<Waypoint> ();
		if(waypoint!=null)
			return true;
		MapElement mapElement = GetComponent<MapElement> ();
		if (mapElement != null)
			return true;
		return false;
	}

	void Start () {
		init();
    }

    public void init(){
		// The guard keeps a second call from adding the same transform to a list again.
		if (!initialized) {
			initialized = true;
			// A flag set to true beforehand stays true, because isDynamic checks it first.
			Dynamic = isDynamic ();
			if (Dynamic)
				Core.saveManager.dynamicObjects.Add (transform);
			else
				Core.saveManager.staticObjects.Add (transform);
		}
	}
 
    /// <summary>
    /// Acts only while uniqueId is 0 and no ID has been assigned. With the default -1 it takes the
    /// counter: if currentUniqueID is 7, the object gets 7 and the counter becomes 8.
    /// </summary>
    public void  assignUniqueId(int id=-1) {
        if (uniqueId == 0&&!assigned) {
            if (id == -1) {
                uniqueId = Core.saveManager.currentUniqueID;
                Core.saveManager.currentUniqueID++;
            }
            else
                uniqueId = id;
            // On a duplicate the error is logged and the transform is left out of both
            // collections, yet the object keeps the clashing ID and is still marked assigned.
            if (Core.saveManager.uniqueIdDict.ContainsKey(uniqueId)){
                Debug.LogError("UID Contains key "+uniqueId+" in "+gameObject.name,gameObject);
            }
            else{
                Core.saveManager.uniqueIdDict.Add(uniqueId, transform);
                Core.saveManager.uniqueIdList.Add(transform);
            }
			assigned=true;
        }
    }
		

    public void getParentId() {	
	}
}
