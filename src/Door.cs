/*
 * Runs a hinged door. It opens and closes a physics body by pushing it with a force or snapping it
 * back, tracks door and barricade health under hits, swaps sprites between plain and barricaded
 * forms, and retags the pathfinding graph so walkers treat the door as passable or blocked.
 * Barricading advances barricadeState by one per call and takes effect only when the count reaches
 * 3. SaveState copies the fields that survive a save, and loadValues writes them back and sets
 * loadedFromSave, which Awake and Start read to restore colliders, sprites and the hinge angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

[ExecuteInEditMode]
[AddComponentMenu("Darkwood/Door")]
[SelectionBase]
public partial class Door : MonoBehaviour {
	
	/// <summary>
	/// Shown name; setName and destroyDoor rebuild it from localized entries, so this initial text
	/// is replaced once Start runs.
	/// </summary>
	public string name="door";
	public Door.Type type;
	public RoomMask roomMask;
	public List<RoomMask> roomMasks;
	public GameObject lightMask;
	public bool opened;
	public bool isEntrance;
	
	/// <summary>
	/// Starting health; Start copies it into health when health is 0, and unDestroy restores it.
	/// </summary>
	public int baseHealth;
	public int health;
	/// <summary>
	/// Upper bound for barricadeHealth: Start clamps into 0..maxBarricadeHealth, and a newly built
	/// barricade is filled to it.
	/// </summary>
	public int maxBarricadeHealth = 500;
	public int barricadeHealth;
	
	public string openSound;
	public string closeSound;
	
	// 0- none, 1/2 during setting up, 3 - barricaded
	public int barricadeState=0;
	[HideInInspector]
	public bool barricaded;
	public bool playerBarricade;
	[HideInInspector]
	public bool destroyed;
	
	public tk2dSprite sprite1;
	public tk2dSprite sprite2;
	
	/// <summary>
	/// Default push for open; thumpForce is three times stronger, and open tells the two apart by
	/// the force value to pick the run sound and wider alert radius.
	/// </summary>
	int openForce=15000;
	int thumpForce=45000;
	
	Transform _transform;
	
	/// <summary>
	/// Nodes whose penalty close resets to 1 before clearing the list.
	/// </summary>
	public List<GraphNode> affectedNodes;
	public GraphUpdateScene graphUpdateScene;
	
	/// <summary>
	/// Keeps setName from rebuilding the barricaded label on every call once it has been set.
	/// </summary>
	bool setBarricadedName;
	public bool loadedFromSave;
	/// <summary>
	/// Saved hinge angle in degrees; Start turns the body by -rot about the hinge anchor when the
	/// door loads opened.
	/// </summary>
	public float rot;
	AudioObject rotateSound;
	public Transform body;
	public float closeSoundDistance;
	public float openSoundDistance;
	public float openRunSoundDistance;
	
	void Awake () {
		_transform = transform;
		
		// Picks default sounds: Random.Range with ints excludes the upper bound, so the suffix is
		// 1, 2 or 3. closeSound is only filled here when openSound was empty.
		if (openSound == null || openSound==string.Empty) {
			openSound = "door_open_0"+Random.Range(1,4);
			closeSound = "door_close_0"+Random.Range(1,4);
		}
		affectedNodes = new List<GraphNode>();

		if (loadedFromSave) {
			// wylacz bo collider sie buguje
			GetComponent<Collider>().enabled = false;
		}
	}
	
	void Start () {
		setName();
		// A health of 0 means not set yet, so any other saved or edited value is kept.
		if (health==0) {
			health = baseHealth;
		}
		
		barricadeHealth = Mathf.Clamp( barricadeHealth, 0, maxBarricadeHealth );
		
		// ExecuteInEditMode runs Start in the editor too; physics and pathfinding work below runs
		// only in play mode.
		if ( Application.isPlaying ) {
			if (opened || destroyed) {
				setPathfindingOpen();
			} else {
				setPathfindingClosed();
			}
			
			// During a load, barricade health comes from the save and initAfterLoadGame enables
			// the colliders; otherwise a barricaded door with no barricade health gets a full
			// barricade.
			if (!Core.loadingGame) {
				if (barricaded && barricadeHealth<=0)
					barricadeHealth = maxBarricadeHealth;
				switchColliders(true);
			}
			
			if (loadedFromSave && destroyed) {
				sprite1.gameObject.SetActive(false);
				sprite2.gameObject.SetActive(false);
			}

			// A door saved open has its Y rotation freed and is turned back to the saved hinge
			// angle.
			if (opened) {
				body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionY;
				opened = true;
				setPathfindingOpen();
				body.RotateAround(body.GetComponent<HingeJoint>().connectedAnchor ,  Vector3.up,  -rot);
				body.GetComponent<Rigidbody>().isKinematic = false;
			}
		}
	}
	
	void Update() {
		if (this.body == null)
			return;
		
		// Rotation sound follows hinge speed: above 0.2 it starts once and its volume is half the
		// speed clamped to 0.01..0.7, so 1.0 gives 0.5; when slower it fades over a second and is
		// dropped so the next swing starts a new one.
		float angularVelocity = this.body.GetComponent<Rigidbody>().angularVelocity.y;
		if (angularVelocity > 0.2) {
			if (this.rotateSound == null) {
				this.rotateSound = AudioController.Play("door_rotating", transform);
			}
		
			if (rotateSound != null)
			rotateSound.volume = Mathf.Clamp(angularVelocity / 2, 0.01f, 0.7f);
		} else if (this.rotateSound != null && !this.rotateSound.isFadingOut) {
			this.rotateSound.FadeOut(1f);
			this.rotateSound = null;
		}
	}
	
	void switchColliders( bool destActive ) {
		BoxCollider[] boxColliders = GetComponentsInChildren<BoxCollider>();
		foreach (BoxCollider bc in boxColliders) {
			bc.enabled = destActive;
		}
	}
	
	void OnEnable() {
		StartCoroutine(waitToUpdateGraph());
	}

	/// <summary>
	/// Called once save values are in place: reapplies barricade sprites and state, silently
	/// destroys a door saved as destroyed, then enables all box colliders.
	/// </summary>
	public void initAfterLoadGame() {
		if (barricaded) {
			setToBarricaded();
		}
		if (destroyed) {
			destroyDoor(true);
		}
		switchColliders(true);
	}
	
	/// <summary>
	/// Loops while the coroutine lives, waiting a random 1 to 2 seconds each round and refreshing
	/// the graph only while the door's rigidbody is awake, so a swinging door updates paths and a
	/// still one does not.
	/// </summary>
	IEnumerator waitToUpdateGraph() {
		while(true) {
			yield return new WaitForSeconds(Random.Range(1f,2f));
			if (this.body.GetComponent<Rigidbody>()!=null && !this.body.GetComponent<Rigidbody>().IsSleeping()) {
				updateGraph();
			} 
				
		}
	}
	
	/// <summary>
	/// Destroyed wins over barricaded; the barricaded label is built once and rebuilt only after
	/// another branch clears setBarricadedName.
	/// </summary>
	public void setName() {
		if (destroyed)
		{
			name = Language.Get("doorway", "Objects");
			setBarricadedName = false;
		}
		else if (barricaded) {
			if (!setBarricadedName) {
				name = Language.Get(type.ToString(), "Objects") +" "+Language.Get("door", "Objects")+" ,"+Language.Get("barricaded", "Objects");
				setBarricadedName = true;
			}
		} else {
			name = Language.Get(type.ToString(), "Objects") + " " + Language.Get("door", "Objects");
			setBarricadedName = false;
		}
	}
	
	/// <summary>
	/// Barricade takes damage first and overflow is not carried to the door: barricade 30 hit for
	/// 50 drops to -20, destroyBarricade zeroes it, and health is unchanged. Metal doors ignore
	/// hits unless canDamageMetal, and normalHit false skips shake, effects and sounds.
	/// </summary>
	public void getHit(int damage, Transform attackerTransform, bool normalHit=true, bool canDamageMetal=false) {
		if (attackerTransform!=null && attackerTransform.GetComponent<Player>()) {
			Core.sendTriggerInfo(this.gameObject,EventTrigger.Type.onGetAttacked,false);
		}
		
		if (this.type==Door.Type.metal && !canDamageMetal) {
			if (normalHit)
				AudioController.Play("door_hit_metal", transform);
			return;
		}
		
		// Camera shakes only when the player is within 250 units.
		if (normalHit && Core.trueDistance(_transform.position,Core.Player._transform.position)<250f)
			Core.CamMain.shake(0.3f,5f);

		if (barricadeHealth>0) {
			barricadeHealth-=damage;
			if (barricadeHealth<=0) {
				destroyBarricade();
			} else {
				if (normalHit) {
					Core.AddPooledPrefab("FX", "door_hit_melee", Core.getYPos(body.position, PosType.decal1, true), Quaternion.Euler(90.0f, 0.0f, 0.0f));
					AudioController.Play("woodenObject_hit", body);
				}
			}
		} else {
			health-=damage;
			if (health<=0) {
				destroyDoor();
			} else {
				if (normalHit) {
					// doorhit particles				
					Core.AddPooledPrefab("FX", "door_hit_melee", Core.getYPos(body.position, PosType.decal1, true), Quaternion.Euler(90.0f, 0.0f, 0.0f));
					AudioController.Play("woodenObject_hit", body);
				}
			}
		}
		// Refreshes the health bar only when it already shows this door.
		if (Core.UI.enemyHealthBar.currentObj==gameObject)
			Core.UI.enemyHealthBar.show(gameObject);
	}
	
	public void destroyBarricade(bool silent=false) {
		// Cuts the last 11 characters, the "_barricaded" suffix setBarricadeState appends, to
		// return to the plain sprite.
		sprite1.SetSprite(sprite1.CurrentSprite.name.Substring(0,sprite1.CurrentSprite.name.Length-11));
		sprite2.SetSprite(sprite2.CurrentSprite.name.Substring(0,sprite2.CurrentSprite.name.Length-11));
		barricaded = false;
		playerBarricade = false;
		barricadeHealth = 0;
		setName();
		// Retags graph nodes near the door; setBarricadeState makes the same call with 5 in place
		// of 4.
		Core.setNodesTagAround(new List<GraphNode>(), transform.position , 1, 4);

		if (Application.isPlaying)
		{
			if (!silent) {
				AudioController.Play("woodenObject_destroy", body);
				Core.AddPooledPrefab("FX", "door_destroy", Core.getYPos(transform.position, PosType.decal1,true), Quaternion.Euler(90.0f, 0.0f, 0.0f));
			}
		}
	}
	
	/// <summary>
	/// Searches the parent and up to three further ancestors for a Location and returns its
	/// bigLocation; logs an error and returns null when none has one.
	/// </summary>
	Location getLocation() {
		if (transform.parent != null) {
			Location loc = transform.parent.GetComponent<Location>();
			if (loc!=null) {
				return loc.bigLocation;
			}
			if (transform.parent.parent!=null) {
				loc = transform.parent.parent.GetComponent<Location>();
				if (loc!=null) {
					return loc.bigLocation;
				}
				if (transform.parent.parent.parent!=null) {
					loc = transform.parent.parent.parent.GetComponent<Location>();
					if (loc!= null )
						return loc.bigLocation;
				}
				if (transform.parent.parent.parent!=null && transform.parent.parent.parent.parent!=null) {
					loc = transform.parent.parent.parent.parent.GetComponent<Location>();
					if (loc!= null )
						return loc.bigLocation;
				}
			}
		}
		
		Debug.LogError("Nie znalazlem lokacji dla "+gameObject,gameObject);
		return null;
	}
	
	/// <summary>
	/// The door's graph area gets tag 7 while closed and 0 while open; without a GraphUpdateScene
	/// nothing changes and a log appears only when test messages are on.
	/// </summary>
	void setPathfindingClosed() {
		if (Application.isPlaying) {
			if (graphUpdateScene!=null) {
				graphUpdateScene.setTag = 7;
				graphUpdateScene.Apply();
			}
			else {
				if (Core.displayTestMessages)
					Debug.LogError("No graphupdate in door "+gameObject.name, gameObject);
			}
		}
	}
	
	void setPathfindingOpen() {
		if (Application.isPlaying) {
			if (graphUpdateScene!=null) {
				graphUpdateScene.setTag = 0;
				graphUpdateScene.Apply();
			} else {
				if (Core.displayTestMessages)
					Debug.LogError("No graphupdate in door "+gameObject.name,gameObject);
			}
		}
	}
	
	public void setToBarricaded() {
		barricadeState = 3;
		setBarricadeState();
	}
	
	/// <summary>
	/// Each call is one building step; nothing changes until the third, when setBarricadeState
	/// applies the barricade.
	/// </summary>
	public void barricade(bool byPlayer = false) {
		playerBarricade = byPlayer;
		barricadeState++;
		setBarricadeState();
	}

	/// <summary>
	/// At state 3 one of three things happens: with the dismantle construction active the barricade
	/// is removed and refunds materials; on an intact door the barricade is set; on a destroyed
	/// door the door is rebuilt instead. The state then returns to 0 and a hammering player
	/// finishes building.
	/// </summary>
	public void setBarricadeState() {
		if (barricadeState ==3) {
			if (Core.ConstructionMenu != null && Core.ConstructionMenu.currentConstruction != null && Core.ConstructionMenu.currentConstruction.type == "dismantle")
			{
				// Refund is 40% of the remaining share: full 500 gives 0.4, so (int)1.2 is 1 wood
				// and (int)2.8 is 2 nails; at 250 it is 0 wood and 1 nail.
				float percentage = (float)barricadeHealth / (float)maxBarricadeHealth * 0.4f;
				Core.Inventory.addItemTypeToPlayer("wood", (int)(3 * percentage), true);
				Core.Inventory.addItemTypeToPlayer("nail", (int)(7 * percentage), true);

				Core.ConstructionMenu.currentConstruction.type = "none";
				destroyBarricade(true);
			}
			else if (!destroyed)
			{
				// set animation
				if (sprite1.CurrentSprite.name.Substring(sprite1.CurrentSprite.name.Length-10,10)!="barricaded") {
					// Suffix is added only when the name doesn't already end in "barricaded", so
					// repeated barricading doesn't stack it.
					sprite1.SetSprite(sprite1.CurrentSprite.name+"_barricaded");
					sprite2.SetSprite(sprite2.CurrentSprite.name+"_barricaded");
				}
				barricaded=true;
				if (Application.isPlaying) {
					// A loaded game keeps the saved barricade health rather than refilling it.
					if (!Core.loadingGame)
						barricadeHealth = maxBarricadeHealth;
					setName();
				}
				Core.setNodesTagAround(new List<GraphNode>(), transform.position , 1, 5);
				// Kinematic body keeps the barricaded door from being pushed open.
				body.GetComponent<Rigidbody>().isKinematic = true;
			}
			else
			{
				unDestroy();
			}

			barricadeState = 0;
			if (Core.Player!=null && Core.Player.hammering)
				Core.Player.doneBuilding = true;
		}
	}
	
	/// <summary>
	/// silently skips sound and effects, as initAfterLoadGame does. An open door is first turned
	/// back by its current local Z angle and frozen; pathfinding is then opened since the frame is
	/// now a gap.
	/// </summary>
	public void destroyDoor(bool silently=false) {
	
		playerBarricade = false;
		sprite1.gameObject.SetActive(false);
		sprite2.gameObject.SetActive(false);
		if (opened) {
			body.RotateAround(body.GetComponent<HingeJoint>().connectedAnchor,  Vector3.up,  body.localRotation.eulerAngles.z );
			body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
			opened = false;
		}
		body.GetComponent<Rigidbody>().isKinematic = true;
		destroyed = true;
		name = Language.Get("doorway", "Objects");

		if (Application.isPlaying && !silently)
		{
			AudioController.Play("woodenObject_destroy", body);
			Core.AddPooledPrefab("FX", "door_destroy", Core.getYPos(body.position,PosType.decal1,true), Quaternion.Euler(90.0f, 0.0f, 0.0f));
		}
		
		setPathfindingOpen();
	}
	
	/// <summary>
	/// Rebuilds a destroyed door closed and frozen with full base health and no barricade; reached
	/// through setBarricadeState on a destroyed door.
	/// </summary>
	public void unDestroy() {
		body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		body.GetComponent<Rigidbody>().isKinematic = true;
		sprite1.gameObject.SetActive(true);
		sprite2.gameObject.SetActive(true);
		health = baseHealth;
		barricadeHealth = 0;
		destroyed = false;
		setName();
		barricadeState = 0;

		setPathfindingClosed();
	}
	
	public enum Type {
		/// <summary>
		/// setName looks each name up as a localization key.
		/// </summary>
		wooden=0, reinforced=200, metal=300
    }

	public void openThump(Transform openerTransform) {
		Core.CamMain.shake(.25f, 10);
		openClose(openerTransform, thumpForce);
	}
	
	public void openClose(Transform openerTransform) {
		openClose(openerTransform, openForce);
	}

	/// <summary>
	/// Does nothing when already open. A given opener transform overrides openerPosition, and a
	/// force of 0 means openForce. The body is pushed along its up axis, with the sign chosen from
	/// the opener's side.
	/// </summary>
	public void open(Vector3 openerPosition, Transform openerTransform, float OpenForce = 0) {
		if (opened)
			return;

		if (openerTransform != null)
		{
			openerPosition = openerTransform.position;
		}

		if (Core.Player.selectedObject == body) {
			Core.Player.deselectObject();
		}

		if (OpenForce==0)
			OpenForce = openForce;

		Core.sendTriggerInfo(this.gameObject,EventTrigger.Type.onOpenCloseDoor,false);

		body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionY;
		body.GetComponent<Rigidbody>().isKinematic = false;

		// Sign depends on which of four yaws within ±1° the door faces and whether the opener has
		// the larger z (for 0 and 180) or larger x (for 90 and 270); any other yaw uses the 270
		// rule.
		if ( body.rotation.eulerAngles.y > 179f && body.rotation.eulerAngles.y < 181f  ) {
			if (openerPosition.z > body.position.z) {
				body.GetComponent<Rigidbody>().AddForce(body.up*-OpenForce );
			} else {
				body.GetComponent<Rigidbody>().AddForce(body.up*OpenForce );
			}
		} else
			if ( body.rotation.eulerAngles.y > 359f || body.rotation.eulerAngles.y < 1f  ) {
			if (openerPosition.z > body.position.z) {
				body.GetComponent<Rigidbody>().AddForce( body.up*OpenForce );
			} else {
				body.GetComponent<Rigidbody>().AddForce(body.up*-OpenForce );
			}
		} else
			if ( body.rotation.eulerAngles.y > 89f && body.rotation.eulerAngles.y < 91f  ) {
			if (openerPosition.x > body.position.x) {
				body.GetComponent<Rigidbody>().AddForce( body.up*OpenForce );
			} else {
				body.GetComponent<Rigidbody>().AddForce(body.up* -OpenForce );
				
			}
		} else
			if ( body.rotation.eulerAngles.y > 269f && body.rotation.eulerAngles.y < 271f  ) {
			if (openerPosition.x > body.position.x) {
				body.GetComponent<Rigidbody>().AddForce( body.up*-OpenForce );
			} else {
				body.GetComponent<Rigidbody>().AddForce(body.up* OpenForce );
			}
		} else {
			if (openerPosition.x > body.position.x) {
				body.GetComponent<Rigidbody>().AddForce( body.up*-OpenForce );
			} else {
				body.GetComponent<Rigidbody>().AddForce(body.up* OpenForce );
			}
		}
		opened = true;

		// Only a Player opener raises alerts around the door; others still play the sound.
		bool canBeAlertedByHimself = false;
		if (openerTransform != null && openerTransform.GetComponent<Player>())
		{
			canBeAlertedByHimself = true;
		}

		// Exactly thumpForce selects the run-in hit sound and openRunSoundDistance.
		if (OpenForce ==thumpForce) {
			AudioController.Play("door_hit_run", body);
			if (canBeAlertedByHimself){
				Character.alertInArea(transform.position, openRunSoundDistance, false, 1f);
			}
			
		}else {
			AudioController.Play(openSound, body);
			if (canBeAlertedByHimself)
				Character.alertInArea(transform.position, openSoundDistance, false, 1f);
		}

		setPathfindingOpen();
	}

	/// <summary>
	/// Snaps the door shut instead of letting physics swing it: pathfinding is closed first, then
	/// the body rotates by 90 minus its local Z about the hinge anchor and is frozen and made
	/// kinematic.
	/// </summary>
	public void close(Transform openerTransform) {

		if (!opened)
			return;
		
		Core.sendTriggerInfo(this.gameObject,EventTrigger.Type.onOpenCloseDoor,false);
		
		setPathfindingClosed();

		foreach (GraphNode node in affectedNodes) {
			node.penalty = 1;
		}
		affectedNodes.Clear();
		Core.Player.deselectObject();
		opened = false;

		body.RotateAround(body.GetComponent<HingeJoint>().connectedAnchor,  Vector3.up,  -body.localRotation.eulerAngles.z + 90);
		body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		body.GetComponent<Rigidbody>().isKinematic = true;
		bool canBeAlertedByHimself = false;
		if (openerTransform != null && openerTransform.GetComponent<Player>())
		{
			canBeAlertedByHimself = true;
		}
		AudioController.Play(closeSound, transform);
		if (canBeAlertedByHimself)
			Character.alertInArea(transform.position, closeSoundDistance, false, 1f);
	}

	/// <summary>
	/// Barricaded doors ignore both open and close. Vector3.zero is passed as position, so with a
	/// null opener the world origin decides the push direction.
	/// </summary>
	public void openClose(Transform openerTransform, int OpenForce) {
		if (!barricaded) {
			if (!opened) {
					open(Vector3.zero, openerTransform, OpenForce);
			} else {
				close(openerTransform);
			}
		}
	}
	
	/// <summary>
	/// Finds the Door from either the door object itself or its body through DoorBody; null when
	/// neither component is present.
	/// </summary>
	public static Door getDoorScript(Transform _transform) {
		Door doorScript = _transform.GetComponent<Door>();
		if (doorScript!=null) {
			return doorScript;
		} else {
			DoorBody doorb = _transform.GetComponent<DoorBody>();
			if (doorb!=null) {
				return doorb.door;
			}
		}
		return null;
	}

	void OnDrawGizmos() {
	}
	
	/// <summary>
	/// Data holder for a door's saved state; the empty constructor lets it be created blank and
	/// filled field by field.
	/// </summary>
	public class SaveState {
		public Type type;
		public bool opened;
		public int health;
		public int barricadeHealth;
		public bool barricaded;
		public bool playerBarricade;
		public bool destroyed;
		public float rot;
		
		public SaveState() {
		}
		
		public SaveState(Door door) {
			this.opened = door.opened;
			this.type = door.type;
			this.health = door.health;
			this.barricadeHealth = door.barricadeHealth;
			this.barricaded = door.barricaded;
			this.playerBarricade = door.playerBarricade;
			this.destroyed = door.destroyed;
			
			if (door.body!=null) {
				// Keeps the saved hinge angle within ±105°. Euler angles read here are 0–360, so
				// values above 180 are read as negative first: 300 is saved as -60.
				float z = door.body.localRotation.eulerAngles.z;
				if (z > 180)
					z -= 360;
				if (z <=105 && z >=-105)
					this.rot = z;
					else
						this.rot = Mathf.Clamp(z,-105,105);
			}
		}
		
		/// <summary>
		/// Writes the values back and sets loadedFromSave; Awake and Start act on that flag and on
		/// rot only if they run after this call.
		/// </summary>
		public void loadValues(Door door) {
			door.opened = this.opened;
			door.type = this.type;
			door.health = this.health;
			door.barricadeHealth = this.barricadeHealth;
			door.barricaded = this.barricaded;
			door.playerBarricade = this.playerBarricade;
			door.destroyed = this.destroyed;
			door.rot = this.rot;
			door.loadedFromSave = true;
		}
	}
}
