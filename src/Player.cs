/*
 * Drives the player character each frame: when canControl allows, Update reads the bound keys
 * through cInput, moves the transform while draining or regaining stamina, turns toward the mouse,
 * picks the usable object under the cursor within reach, and handles aiming, reloading and the
 * primary action. Clicks reach the player through InputScript events and are routed by the kind of
 * selected object. Crafting, trap disarming, placing and construction all share one ProgressBar:
 * starting it halts the player and blocks control until the bar calls progressBarCompleted, which
 * finishes whichever action flag is set. Short states such as attacking, reloading, aimingReturn
 * and gettingHit are cleared by delayed startRoutine calls. Death runs through die to respawn,
 * which sets the same wake-up flags that Update turns into a WakeUp animation. SaveState captures
 * the player and restores it in two passes.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The player's character: moves on the bound actions, runs on stamina, aims and attacks with the
/// held item, selects and uses world objects, carries out the timed actions shown on the progress
/// bar, and keeps the state the menus read.
/// </summary>
public class Player : CharBase
{
	/// <summary>
	/// Where the player stands: the location (a sub-location when inside one) and its big location.
	/// </summary>
	public class WhereAmI
	{
		public Location location;
		public Location bigLocation;
		/// <summary>
		/// True when the found location or its big location is marked underground; checkWhereAmI
		/// rewrites all three fields together.
		/// </summary>
		public bool inUndergroundLocation;
	}

	/// <summary>
	/// Reads Component.transform on every access; nothing is cached.
	/// </summary>
	public Transform _transform { get { return transform; } }
	/// <summary>
	/// When left unassigned, Awake falls back to Core.UI.cursor.
	/// </summary>
	public Cursor cursor;
	public GameObject MouseText;
	public PlayerSkills skills;
	/// <summary>
	/// Non-null while a timed action runs; canControl treats any live bar as blocking, and
	/// progressBarCompleted or interruptProgressBar clear it.
	/// </summary>
	public ProgressBar progressBar;
	public Collider flashlightCollider;
	public tk2dSpriteAnimator animator;
	public CharacterSounds sounds;
	public WhereAmI whereAmI = new WhereAmI();

	// MOVEMENT (speeds are units per second divided by 15, as for creatures)
	public float walkSpeed = 9f;
	/// <summary>
	/// move multiplies the chosen speed by 15 and deltaTime, so 15 gives 225 units per second at
	/// speedModifier 1.
	/// </summary>
	public float runSpeed = 15f;
	/// <summary>
	/// Stamina lost per second while running, divided by enduranceModifier; at modifier 1 a bar of
	/// 100 would empty in ten seconds.
	/// </summary>
	public float staminaDrain = 10f;
	/// <summary>
	/// Stamina regained per second when neither running nor attacking; no modifier applies.
	/// </summary>
	public float staminaRegen = 10f;
	/// <summary>
	/// Read from PlayerPrefs in Start; when set, Up moves along the facing instead of along world
	/// +Z.
	/// </summary>
	public bool relativeControls;
	public bool running;
	/// <summary>
	/// Set when running empties stamina; canRun clears it once stamina is back to a quarter of
	/// maxStamina.
	/// </summary>
	bool exhausted;
	/// <summary>
	/// Normalized input direction on the XZ plane, zero whenever control is blocked.
	/// </summary>
	Vector3 moveDirection;

	// STATE
	public bool firstPlay = true;
	/// <summary>
	/// Blocks control through canControl; set for the wake-up after a dream or respawn and cleared
	/// by endSleep.
	/// </summary>
	public bool performingAction;
	/// <summary>
	/// Update reacts once: it plays WakeUp and schedules endSleep 2 seconds later, with wakingUp
	/// preventing a second start.
	/// </summary>
	public bool endingSleep;
	bool wakingUp;
	public bool dying;
	/// <summary>
	/// Held for 0.4 seconds after an interrupting hit.
	/// </summary>
	public bool gettingHit;
	public bool isAntagonist;
	public bool inDialogue;
	public bool inShop;
	public bool inItemMenu;
	public bool inLevelingMenu;
	public bool gotInventory;
	public bool isInLight;
	public bool touchedByLight;
	/// <summary>
	/// Only one container is shown at a time; initiateOpenCloseInventory hides the previous one
	/// first.
	/// </summary>
	public Inventory openedItemInventory;
	public NPC talkedToNPC;
	public Transform selectedObject;
	public Transform itemInteractingWith;
	/// <summary>
	/// The selection taken at the last short click, so selectCurrentInteractedWithObject can select
	/// it again with refreshed text.
	/// </summary>
	Transform interactedObject;
	/// <summary>
	/// Planar limit for selecting objects; an open container closes beyond 1.5 times this, 180
	/// units by default.
	/// </summary>
	public float reach = 120f;
	/// <summary>
	/// checkInCombatChars prunes dead or destroyed entries and picks the music from whether any
	/// remain.
	/// </summary>
	public List<Character> charactersAttackingMe = new List<Character>();
	/// <summary>
	/// Kept by the collision callbacks as the transforms currently in contact, each listed once.
	/// </summary>
	public List<Transform> touchedTransforms = new List<Transform>();
	public AudioObject bansheeAgitatedSoundAO;
	public controllerDelegate onPlayerDeathDelegate;

	// VIEW: the cone angle (fovDot, degrees) and the view distance, which eases toward currentDestFOV
	float fovDot = 85f;
	public float defaultFOV = 1500f;
	public float thirdEyeFOV = 3000f;
	/// <summary>
	/// Update eases currentFOV toward this at rate 2 per second: moving from 1500 to 3000 covers 50
	/// units in the first frame at 60 fps.
	/// </summary>
	public float currentDestFOV = 1500f;
	/// <summary>
	/// The distance isInSight actually tests against.
	/// </summary>
	float currentFOV = 1500f;

	// HUNGER
	public bool hungry;
	public bool fedToday;
	public bool ignoreNightSickness;

	// ITEMS AND ACTIONS
	public InvItemClass currentItem;
	/// <summary>
	/// Recreated in Start and used whenever currentItem is null, so currentWeapon has a base class
	/// to fall back to.
	/// </summary>
	public InvItemClass fists;
	public List<CraftingRecipes> recipes = new List<CraftingRecipes>();
	public bool attacking;
	public bool aiming;
	public bool aimingReturn;
	public bool reloading;
	/// <summary>
	/// Spread in degrees either side of the facing: set to maxAim when aiming starts, narrowed
	/// toward minAim while Aim is held, widened by turning and recoil.
	/// </summary>
	public float currentAim;
	/// <summary>
	/// Earliest Time.time for the next trigger pull; pushed forward by fireRate even when the clip
	/// is empty.
	/// </summary>
	float nextShotTime;
	public bool dragging;
	/// <summary>
	/// True for 0.3 seconds after dragging begins; endingDragging likewise after it ends.
	/// </summary>
	public bool startingDragging;
	public bool endingDragging;
	public Item itemBeingDragged;
	public bool crafting;
	public bool placingItem;
	public bool constructing;
	public bool hammering;
	/// <summary>
	/// Cleared when construction starts and set only after a window is barricaded or dismantled.
	/// </summary>
	public bool doneBuilding;
	public bool disarmingTrap;
	/// <summary>
	/// Placement preview created by switchToItem for placeable items; while it exists, the primary
	/// action places instead of attacking.
	/// </summary>
	ProxyItem proxyItem;
	/// <summary>
	/// These are saved when an action starts and read by progressBarCompleted when its bar fills.
	/// </summary>
	Item itemBeingDisarmed;
	CraftingRecipes craftingRecipes;
	CraftingRecipes.Recipe craftingRecipe;
	Transform constructionTarget;

	// PROGRESS (levelRequirements are cumulative experience per level)
	public float experience;
	public int currentLevel;
	public float[] levelRequirements = { 100, 250, 450, 700, 1000, 1400, 1900, 2500, 3200, 4000 };
	/// <summary>
	/// Saved by object ID and resolved in SaveState.loadValues2, after all saved objects exist.
	/// </summary>
	ExperienceMachine experienceMachine;
	public float expGainModifier = 1f;
	public float electricityModifier = 1f;
	public float durabilityModifier = 1f;
	public float handlingModifier = 1f;

	/// <summary>
	/// Bit mask of layers 0 and 15, the only layers sightBlocked casts against.
	/// </summary>
	const int sightBlockingLayers = (1 << 0) | (1 << 15);

	/// <summary>
	/// Fills any unassigned references from components on the same object and hooks animation frame
	/// events for footstep sounds.
	/// </summary>
	void Awake()
	{
		if (skills == null)
			skills = GetComponent<PlayerSkills>();
		if (effects == null)
			effects = GetComponent<CharacterEffects>();
		if (animator == null)
			animator = GetComponent<tk2dSpriteAnimator>();
		if (sounds == null)
			sounds = GetComponent<CharacterSounds>();
		if (animator != null)
			animator.AnimationEventTriggered += animationTriggerListener;
		if (cursor == null)
			cursor = Core.UI.cursor;
		// The in-game cursor is marked here rather than in its inspector.
		cursor.isCursor = true;
		// Leaves the cursor in its Idle state with no cursor type.
		cursor.doAction("Idle", null);
	}

	public override void Start()
	{
		// Exactly zero counts as unset and is filled to the maximum, so any nonzero value already
		// set is kept.
		if (health == 0)
			health = maxHealth;
		if (stamina == 0)
			stamina = maxStamina;
		relativeControls = PlayerPrefs.GetInt("RelativeControls") == 1;
		// The arguments give a stack of one with quality none and the recipe flag off.
		fists = new InvItemClass("fists", 1, 1, InvItem.ModifierQuality.none, false);
		if (InvItemClass.isNull(currentItem))
			currentItem = fists;
		// Clicks arrive through these InputScript events rather than being polled in Update.
		Core.InputScript.onShortClick += onShortClick;
		Core.InputScript.onLongClick += onLongClick;
		startRoutine(checkGround, 0.4f, 0.6f, true);
		// Also called once at once so whereAmI is filled before the first scheduled check.
		startRoutine(checkWhereAmI, 0.5f, true);
		checkWhereAmI();
	}

	/// <summary>
	/// FOV eases even when dead, the wake-up starts before the control check, and move runs every
	/// frame, so stamina regenerates and animations update while control is blocked.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (!isActive)
			return;
		currentFOV = Mathf.Lerp(currentFOV, currentDestFOV, 2f * Time.deltaTime);
		if (!alive)
			return;
		if (endingSleep && !wakingUp)
		{
			wakingUp = true;
			playAnim("WakeUp");
			startRoutine(endSleep, 2f);
		}
		// Running needs control, actual input, the held Run key and canRun, so standing still
		// never drains stamina.
		bool control = canControl();
		moveDirection = control ? getInputDirection() : Vector3.zero;
		running = control && moveDirection != Vector3.zero && cInput.GetKey("Run") && canRun();
		move();
		if (control)
		{
			faceMouse();
			checkSelection();
			handleItemInputs();
		}
		else if (aiming && !cInput.GetKey("Aim"))
		{
			stopAiming();
		}
		// The inventory key works apart from canControl, so it still toggles during a timed
		// action; only input locks, the main menu, dialogue, the leveling menu and dying stop it.
		if (cInput.GetKeyDown("Inventory") && !Core.forbidInputs && !Core.mainMenu && !inDialogue && !inLevelingMenu && !dying)
			getIntoInventory();
		// A container left behind closes once the player walks out of reach.
		if (openedItemInventory != null && !inShop && Vector2.Distance(Core.toVector2(openedItemInventory.transform.position), Core.toVector2(_transform.position)) > reach * 1.5f)
			openedItemInventory.hide();
	}

	/// <summary>
	/// Any live progress bar, open menu, action, immobilisation, death or wake-up blocks all
	/// movement, selection and item input.
	/// </summary>
	bool canControl()
	{
		return !Core.forbidInputs && !Core.mainMenu && !performingAction && !immobilised && !dying && !endingSleep && progressBar == null && !inMenu();
	}

	Vector3 getInputDirection()
	{
		// Opposite keys cancel to 0.
		float h = (cInput.GetKey("Right") ? 1f : 0f) - (cInput.GetKey("Left") ? 1f : 0f);
		float v = (cInput.GetKey("Up") ? 1f : 0f) - (cInput.GetKey("Down") ? 1f : 0f);
		Vector3 dir = new Vector3(h, 0f, v);
		if (relativeControls)
		{
			// Up walks where the player faces, left and right strafe.
			Vector3 forward = flatForward();
			// Forward turned 90 degrees clockwise on the ground plane: forward (0,0,1) gives right
			// (1,0,0).
			Vector3 right = new Vector3(forward.z, 0f, -forward.x);
			dir = forward * v + right * h;
		}
		// Diagonals are normalized, so Up with Right gives about (0.707, 0, 0.707) instead of
		// length 1.414.
		return dir.normalized;
	}

	bool canRun()
	{
		// Once out of breath the player runs again only after getting a quarter back.
		if (exhausted && stamina >= maxStamina / 4f)
			exhausted = false;
		// Besides exhaustion, dragging, aiming, crafting and ground marked cantRun forbid running.
		return !exhausted && !dragging && !aiming && !crafting && !(ground != null && ground.cantRun);
	}

	void move()
	{
		if (running)
		{
			// Drain is divided by enduranceModifier: drain 10 at modifier 2 costs 5 per second,
			// clamped at zero.
			if (!Core.noStaminaDrain)
				stamina = Mathf.Max(stamina - staminaDrain / enduranceModifier * Time.deltaTime, 0f);
			// Recomputed only while running, so once set it stays set during walking until canRun
			// sees a quarter regained.
			exhausted = stamina == 0f;
		}
		else if (!attacking && stamina < maxStamina)
		{
			// Regeneration pauses during a melee attack and stops at maxStamina.
			stamina = Mathf.Min(stamina + staminaRegen * Time.deltaTime, maxStamina);
		}
		if (moveDirection == Vector3.zero)
		{
			// With no input only the animation changes: Aim while aiming, otherwise Idle.
			playAnim(aiming ? "Aim" : "Idle");
			return;
		}
		// Multipliers stack: walking at 9 while aiming a weapon that slows, in water, on ground
		// with slowDownAmount 0.8 gives 9 × 0.5 × 0.5 × 0.8 = 1.8, times 15 is 27 units per second
		// at speedModifier 1.
		float speed = running ? runSpeed : walkSpeed;
		if ((aiming && !currentWeapon().aimDontSlow) || dragging)
			speed *= 0.5f;
		if (groundType == GroundType.water)
			speed *= 0.5f;
		if (ground != null)
			speed *= ground.slowDownAmount;
		// Moves the transform directly rather than setting a rigidbody velocity.
		_transform.position += moveDirection * speed * speedModifier * Time.deltaTime * 15f;
		playAnim(running ? "Run" : "Walk");
	}

	void faceMouse()
	{
		Vector3 d = Core.mouseWorldPosition() - _transform.position;
		// Skips the turn when the mouse is exactly over the player, where Atan2 would give heading
		// 0.
		if (d.x == 0f && d.z == 0f)
			return;
		// Atan2(x, z) measures from +Z toward +X: a mouse straight along +X gives 90 degrees.
		float heading = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
		// Turn penalty uses the angle before this frame's rotation: a 30 degree turn with
		// rotationPenalty 0.1 adds 3 degrees of spread, capped at maxAim.
		if (aiming)
		{
			// Turning while aiming spreads the aim again.
			currentAim = Mathf.Min(currentAim + Vector3.Angle(flatForward(), new Vector3(d.x, 0f, d.z)) * currentWeapon().rotationPenalty, currentWeapon().maxAim);
		}
		// With 90 degrees on X, the local up axis points along the heading, which is what
		// flatForward reads.
		_transform.rotation = Quaternion.Euler(90f, heading, 0f);
	}

	/// <summary>
	/// Local up projected onto the ground plane and normalized, which is the facing under the
	/// rotation faceMouse sets.
	/// </summary>
	Vector3 flatForward()
	{
		Vector3 f = _transform.up;
		f.y = 0f;
		return f.normalized;
	}

	/// <summary>
	/// Clears this frame's intent only; Update recomputes both next frame if control remains.
	/// </summary>
	public void halt()
	{
		running = false;
		moveDirection = Vector3.zero;
		playAnim("Idle");
	}

	/// <summary>
	/// Keeps the current height and refreshes ground and location at once instead of waiting for
	/// their routines.
	/// </summary>
	public void teleportTo(Vector3 pos)
	{
		halt();
		_transform.position = new Vector3(pos.x, _transform.position.y, pos.z);
		checkGround();
		checkWhereAmI();
	}

	/// <summary>
	/// Drops running and ends aiming if Aim is no longer held.
	/// </summary>
	public void checkInputs()
	{
		running = false;
		if (aiming && !cInput.GetKey("Aim"))
			stopAiming();
	}

	/// <summary>
	/// A path that doesn't load as a tk2dSpriteAnimation leaves Library null, after which playAnim
	/// does nothing.
	/// </summary>
	public void switchAniLibrary(string lib)
	{
		if (animator != null)
			animator.Library = Resources.Load(lib, typeof(tk2dSpriteAnimation)) as tk2dSpriteAnimation;
	}

	void playAnim(string clip)
	{
		// Skips clips the library lacks and doesn't restart a clip already playing, so move can
		// call it every frame without resetting the animation.
		if (animator != null && animator.Library != null && animator.Library.GetClipByName(clip) != null && (animator.CurrentClip == null || animator.CurrentClip.name != clip))
			animator.Play(clip);
	}

	// The walk and run clips step with their frame events, as the creatures' do.
	void animationTriggerListener(tk2dSpriteAnimator a, tk2dSpriteAnimationClip clip, int frame)
	{
		// Event names are compared exactly; any other event on a frame is ignored.
		string e = clip.GetFrame(frame).eventInfo;
		if (sounds != null && e == "FootHitGround")
			sounds.playFootHitGround(1f);
		else if (sounds != null && e == "FootHitGroundRun")
			sounds.playFootHitGroundRun();
	}

	/// <summary>
	/// Runs 2 seconds after WakeUp starts and releases the control lock set by endDreaming or
	/// respawn.
	/// </summary>
	void endSleep()
	{
		endingSleep = false;
		wakingUp = false;
		performingAction = false;
	}

	/// <summary>
	/// After a dream the player wakes up lying down, unless the dream says otherwise.
	/// </summary>
	public void endDreaming(bool dontLieDown)
	{
		// resetState runs first, so a wake-up pending from before is cancelled before a new one
		// may be set.
		resetState();
		if (!dontLieDown)
		{
			endingSleep = true;
			performingAction = true;
		}
	}

	public void resetState()
	{
		interruptAllActions();
		halt();
		performingAction = false;
		endingSleep = false;
		wakingUp = false;
		attacking = false;
		gettingHit = false;
		// Cancels a pending endSleep so it can't clear flags later.
		stopRoutine(endSleep, true);
	}

	// ---------- VIEW AND WHEREABOUTS ----------

	public void modifyFOVDot(float value, float time)
	{
		// Zero or negative time sets the angle at once; otherwise DOTween animates fovDot to value
		// over time seconds through the getter and setter lambdas.
		if (time <= 0f)
			fovDot = value;
		else
			DOTween.To(() => fovDot, x => fovDot = x, value, time);
	}

	/// <summary>
	/// In the view cone, within view distance, and no wall in between.
	/// </summary>
	public bool isInSight(Transform t)
	{
		// Works on the ground plane: the height difference is dropped before distance and angle.
		Vector3 d = t.position - _transform.position;
		d.y = 0f;
		float distance = d.magnitude;
		if (distance > currentFOV)
			return false;
		// A target at zero distance skips the angle test; with fovDot 85 and modifiers 1, a target
		// 50 degrees off the facing fails against the 42.5 limit.
		if (distance > 0f && Vector3.Angle(flatForward(), d) > fovDot * FOVskillModifier * FOVeffectModifier / 2f)
			return false;
		return !sightBlocked(d, distance, t);
	}

	bool sightBlocked(Vector3 direction, float distance, Transform target)
	{
		// Every hit is scanned; anything other than the player itself or the target and its
		// children counts as a blocker.
		RaycastHit[] hits = Physics.RaycastAll(_transform.position, direction, distance, sightBlockingLayers);
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].transform != _transform && (target == null || !hits[i].transform.IsChildOf(target)))
				return true;
		}
		return false;
	}

	void checkWhereAmI()
	{
		Location found = null;
		// Casts straight down from height 2000 for 4000 units on the layer 22 mask, covering
		// heights 2000 down to -2000.
		RaycastHit[] hits = Physics.RaycastAll(new Vector3(_transform.position.x, 2000f, _transform.position.z), Vector3.down, 4000f, 1 << 22);
		for (int i = 0; i < hits.Length; i++)
		{
			Location loc = hits[i].transform.GetComponent<Location>();
			// A sub-location is more precise than the big location around it.
			if (loc != null && (found == null || loc.isSubLocation))
				found = loc;
		}
		// The first location hit is kept unless a later one is a sub-location; among several
		// sub-locations the last in RaycastAll's order wins.
		whereAmI.location = found;
		whereAmI.bigLocation = found != null ? found.bigLocation : null;
		whereAmI.inUndergroundLocation = found != null && (found.isUnderground || (whereAmI.bigLocation != null && whereAmI.bigLocation.isUnderground));
	}

	public Waypoint closestWaypoint()
	{
		// Null outside any location.
		if (whereAmI.bigLocation == null)
			return null;
		return Helpers.getClosestFrom<Waypoint>(whereAmI.bigLocation.waypointsInside, _transform.position);
	}

	public bool inMenu()
	{
		// Counts the player's own menu flags and the global menus, plus an item being interacted
		// with or an active interactive item.
		return inItemMenu || inDialogue || inShop || inLevelingMenu || itemInteractingWith != null || Core.ConstructionMenu.open
			|| Core.UI.journal.opened || Core.Map.opened || Core.SkillsMenu.opened || Core.UI.currentInteractiveItem != null;
	}

	/// <summary>
	/// The dialogue holds performingAction while its shop is open, and the shop is worked from the inventory.
	/// </summary>
	public bool performingNonInventoryAction()
	{
		// dying counts whether or not performingAction is set.
		return (performingAction && !inShop) || placingItem || constructing || disarmingTrap || dying;
	}

	public bool withinReach()
	{
		// Planar distance from player to mouse through Core.toVector2, matching the reach test in
		// checkSelection.
		return Vector2.Distance(Core.toVector2(Core.mouseWorldPosition()), Core.toVector2(_transform.position)) < reach;
	}

	public bool canSeeAtCursor()
	{
		Vector3 d = Core.mouseWorldPosition() - _transform.position;
		d.y = 0f;
		// A null target means anything on the blocking layers between player and cursor counts.
		return !sightBlocked(d, d.magnitude, null);
	}

	// ---------- SELECTION AND WORLD INTERACTION ----------

	/// <summary>
	/// Selects the usable object under the mouse when it is within reach.
	/// </summary>
	void checkSelection()
	{
		// While aiming, dragging, the inventory is open, an item is held or a slot is picked, the
		// selection is cleared and nothing new is taken.
		if (aiming || dragging || Core.Inventory.open || Core.pickedUpItem != null || Core.inventoryController.UIslot != null)
		{
			if (selectedObject != null)
				deselectObject();
			return;
		}
		Vector3 mouse = Core.mouseWorldPosition();
		Transform found = null;
		float closest = float.MaxValue;
		// Casts down through all layers; the smallest hit distance is the topmost selectable
		// object under the mouse.
		RaycastHit[] hits = Physics.RaycastAll(new Vector3(mouse.x, 2000f, mouse.z), Vector3.down, 4000f);
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].distance < closest && isSelectable(hits[i].transform))
			{
				closest = hits[i].distance;
				found = hits[i].transform;
			}
		}
		// Reach is measured to the object's position, not to the mouse point.
		if (found != null && Vector2.Distance(Core.toVector2(found.position), Core.toVector2(_transform.position)) > reach)
			found = null;
		if (found == null)
		{
			if (selectedObject != null)
				deselectObject();
		}
		else
		{
			// selectObject returns early for the same object, so calling it every frame leaves the
			// cursor alone.
			selectObject(found, false);
		}
	}

	bool isSelectable(Transform t)
	{
		// Doors and NPCs are always selectable; items need their own isSelectable and a Selectable
		// whose selectable flag is set.
		if (Door.getDoorScript(t) != null || t.GetComponent<NPC>() != null)
			return true;
		Item item = t.GetComponent<Item>();
		Selectable selectable = t.GetComponent<Selectable>();
		return item != null && item.isSelectable && selectable != null && selectable.selectable;
	}

	public void selectObject(Transform t, bool refresh)
	{
		// refresh rebuilds the text for the same object, for example turning Open into Close after
		// a door opens.
		if (selectedObject == t && !refresh)
			return;
		selectedObject = t;
		// Defaults for a plain item: Hand cursor and PickUp text.
		string cursorType = "Hand";
		string text = "PickUp";
		Door door = Door.getDoorScript(t);
		Item item = t.GetComponent<Item>();
		if (door != null)
		{
			cursorType = "Door";
			text = door.opened ? "Close" : "Open";
		}
		else if (t.GetComponent<NPC>() != null)
		{
			cursorType = "Talk";
			text = "Talk";
		}
		else if (item != null)
		{
			// Item checks go in order: switchable, then an openable container that isn't a dropped
			// item, then examinable.
			if (item.switchable)
			{
				cursorType = "Light";
				text = "Switch";
			}
			else if (item.hasInventory && !item.isDroppedItem)
			{
				cursorType = "Container";
				text = "Open";
			}
			else if (item.GetComponent<Examinable>() != null)
			{
				cursorType = "Eye";
				text = "Examine";
			}
		}
		// Only doors and non-dropped items offer the long-click item menu.
		cursor.hasItemMenu = door != null || (item != null && !item.isDroppedItem);
		cursor.selected = true;
		cursor.doAction("Open", cursorType);
		// Dropped items show their own name instead of a localized verb.
		cursor.actionText.text = item != null && item.isDroppedItem ? item.getRealName() : Language.Get(text, "UI");
	}

	public void deselectObject(bool resetInteraction = false)
	{
		// With resetInteraction, actions are interrupted even when nothing is selected.
		if (resetInteraction)
			interruptAllActions();
		if (selectedObject == null)
			return;
		selectedObject = null;
		cursor.selected = false;
		cursor.hasItemMenu = false;
		cursor.doAction("Close");
	}

	public void selectCurrentInteractedWithObject()
	{
		if (interactedObject != null)
			selectObject(interactedObject, true);
	}

	void onShortClick()
	{
		if (selectedObject == null || !canControl())
			return;
		// Remembers the clicked object, then routes by type: door, then NPC, then item.
		interactedObject = selectedObject;
		Door door = Door.getDoorScript(selectedObject);
		if (door != null)
		{
			// Every door click sends onActivate before the door's state is checked.
			Core.sendTriggerInfo(selectedObject.gameObject, EventTrigger.Type.onActivate, false);
			// A barricade is dismantled and a doorway rebuilt from the construction menu.
			if (door.barricaded || door.destroyed)
				Core.ConstructionMenu.initialize(door.transform);
			else if (door.GetComponent<Locked>().isLocked())
				tryToOpenLockedObject();
			else
				openCloseDoor(door);
			return;
		}
		NPC npc = selectedObject.GetComponent<NPC>();
		if (npc != null)
		{
			npc.talkTo();
			return;
		}
		Item item = selectedObject.GetComponent<Item>();
		if (item != null)
			item.activate();
	}

	void onLongClick()
	{
		// The item menu opens only when the selection set hasItemMenu.
		if (selectedObject != null && canControl() && cursor.hasItemMenu)
			Core.ItemMenu.initialize(selectedObject);
	}

	/// <summary>
	/// Running into a door thumps it open.
	/// </summary>
	public void openCloseDoor(Door door)
	{
		// The thump applies only to opening a closed door while running; everything else uses
		// openClose.
		if (running && !door.opened)
			door.openThump(_transform);
		else
			door.openClose(_transform);
		// Stops running so the next frame doesn't carry on into the doorway.
		halt();
	}

	public void tryToOpenLockedObject()
	{
		if (selectedObject == null)
			return;
		Door door = Door.getDoorScript(selectedObject);
		// When the selection belongs to a door, the lock is taken from the door script's object.
		Locked locked = door != null ? door.GetComponent<Locked>() : selectedObject.GetComponent<Locked>();
		// Only shows a message: the lock's own tryToOpenMessage key is preferred over the generic
		// Playermsg_locked.
		if (locked != null && !string.IsNullOrEmpty(locked.tryToOpenMessage))
			displayMessage(Language.Get(locked.tryToOpenMessage, "UI"));
		else
			displayMessage(Language.Get("Playermsg_locked", "UI"));
	}

	public void initiateOpenCloseInventory(Inventory inv)
	{
		// Toggles for the same open inventory; a different one replaces the current.
		if (openedItemInventory == inv && inv.open)
		{
			inv.hide();
			return;
		}
		if (openedItemInventory != null)
			openedItemInventory.hide();
		openedItemInventory = inv;
		inv.show();
	}

	public void closeInventory()
	{
		if (openedItemInventory != null)
			openedItemInventory.hide();
	}

	/// <summary>
	/// Opens or closes the backpack together with the crafting grid.
	/// </summary>
	public void getIntoInventory()
	{
		// Closing also hides the item popup; opening clears the world selection first.
		if (Core.Inventory.open)
		{
			Core.Inventory.hide();
			Core.Crafting.hide();
			Core.inventoryController.itemPopup.hide();
			gotInventory = false;
		}
		else
		{
			deselectObject();
			Core.Inventory.show();
			Core.Crafting.show();
			gotInventory = true;
		}
	}

	public void closePopups()
	{
		Core.inventoryController.itemPopup.hide();
		if (inItemMenu)
			Core.ItemMenu.close();
		if (Core.ConstructionMenu.open)
			Core.ConstructionMenu.close();
		deselectObject();
	}

	void OnCollisionEnter(Collision collision)
	{
		// Each transform is listed once even with several contacts, so a single Remove on exit
		// clears it.
		if (!touchedTransforms.Contains(collision.transform))
			touchedTransforms.Add(collision.transform);
	}

	void OnCollisionExit(Collision collision)
	{
		touchedTransforms.Remove(collision.transform);
	}

	// ---------- ITEMS ----------

	InvItem currentWeapon()
	{
		// Falls back to fists' base class when the hand is empty.
		return InvItemClass.isNull(currentItem) ? fists.baseClass : currentItem.baseClass;
	}

	/// <summary>
	/// Puts the item in hand, switching it on if its slot asked for that.
	/// </summary>
	public void switchToItem(InvItemClass item, bool playSound)
	{
		// Aiming ends only when the new item differs from an aimable old one.
		if (!InvItemClass.isNull(currentItem) && currentItem != item && currentItem.baseClass.canBeAimed && aiming)
			stopAiming();
		currentItem = item;
		// Any old placement preview is hidden, even when the new item is empty.
		removeProxyItem();
		if (InvItemClass.isNull(item))
			return;
		// Items flagged shouldBeActive are switched on as they come into hand.
		if (item.shouldBeActive)
			item.switchActive(true);
		switchAniLibrary(item.baseClass.aniLibrary);
		// Fists switch in silently.
		if (playSound && item != fists)
			AudioController.Play(item.baseClass.getSound, _transform);
		if (item.baseClass.canBePlaced && item.baseClass.item != null)
		{
			// The preview is the item's own prefab at the mouse position with a ProxyItem added.
			proxyItem = ((GameObject)Instantiate(item.baseClass.item, Core.mouseWorldPosition(), Quaternion.Euler(90f, 0f, 0f))).AddComponent<ProxyItem>();
		}
	}

	void removeProxyItem()
	{
		if (proxyItem != null)
			proxyItem.hide();
		proxyItem = null;
	}

	public bool canSwitchItem()
	{
		return !attacking && !reloading && !placingItem && !constructing && !dying && alive;
	}

	public bool hasRecipe(string itemType)
	{
		for (int i = 0; i < recipes.Count; i++)
		{
			// Matches by the type of the InvItem on each recipe's object; null entries are
			// skipped.
			if (recipes[i] != null && recipes[i].GetComponent<InvItem>().type == itemType)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Drops the item in front of the player as a pick-up; the held item is let go of.
	/// </summary>
	public void spawnDroppedInvItem(InvItemClass item)
	{
		// If the item is the one held on the cursor, its UI copy is destroyed and the cursor text
		// hidden.
		if (item == Core.pickedUpItem)
		{
			if (item.UIInvItem != null)
				Destroy(item.UIInvItem.gameObject);
			Core.pickedUpItem = null;
			cursor.activateActionText(false);
		}
		item.UIInvItem = null;
		// Dropped 40 units ahead along the facing, with height from Core.getYPos.
		Vector3 pos = Core.getYPos(_transform.position + flatForward() * 40f, PosType.normal);
		GameObject dropped = Core.AddPrefab("Objects/DroppedItem", pos, Quaternion.Euler(90f, Random.Range(0f, 360f), 0f));
		Inventory inv = dropped.GetComponent<Inventory>();
		// A prefab with no slots gets one; slot 0 always receives the item.
		if (inv.slots.Count == 0)
			inv.slots.Add(new InvSlot());
		inv.slots[0].inventory = inv;
		// A new InvItemClass built from item is stored, not item itself.
		inv.slots[0].createItem(new InvItemClass(item));
		dropped.GetComponent<Item>().refreshName();
		// Registered so the pick-up is saved with the world.
		Core.addToSaveable(dropped, true);
	}

	public void spawnDroppedInvItemm(bool isRecipe, string type, int amount = 1)
	{
		// Builds a stack of amount with quality none and drops it through spawnDroppedInvItem.
		spawnDroppedInvItem(new InvItemClass(type, 1, amount, InvItem.ModifierQuality.none, isRecipe));
	}

	void handleItemInputs()
	{
		InvItem weapon = currentWeapon();
		// Aiming holds while Aim is pressed, the weapon can be aimed and no reload runs.
		if (cInput.GetKey("Aim") && weapon.canBeAimed && !reloading)
		{
			// Spread moves toward minAim by handling × handlingModifier × aimModifier per second:
			// handling 20 takes maxAim 30 to minAim 5 in 1.25 seconds at modifiers 1.
			if (!aiming)
				startAiming(weapon);
			// The spread narrows with the item's handling.
			currentAim = Mathf.MoveTowards(currentAim, weapon.minAim, weapon.handling * handlingModifier * aimModifier * Time.deltaTime);
		}
		else if (aiming)
		{
			stopAiming();
		}
		if (cInput.GetKeyDown("Reload") && weapon.canBeReloaded && !reloading)
			reload();
		// The primary action counts only when no selection, picked slot, held item or open
		// inventory claims the click.
		bool freeClick = selectedObject == null && Core.inventoryController.UIslot == null && Core.pickedUpItem == null && !Core.Inventory.open;
		if (!cInput.GetKeyDown("PrimaryAction") || !freeClick)
			return;
		// A placement preview wins over the weapon; firearms fire only while aiming, melee weapons
		// swing otherwise.
		if (proxyItem != null)
			startPlacing();
		else if (weapon.isFirearm)
		{
			if (aiming)
				shoot(weapon);
		}
		else if (weapon.isMelee)
			meleeAttack(weapon);
	}

	void startAiming(InvItem weapon)
	{
		// Aiming starts at the widest spread and stops running.
		aiming = true;
		running = false;
		currentAim = weapon.maxAim;
		AudioController.Play(weapon.aimSound, _transform);
	}

	void stopAiming()
	{
		aiming = false;
		// aimingReturn stays true for 0.3 seconds, until endAimReturn.
		aimingReturn = true;
		if (!InvItemClass.isNull(currentItem))
			AudioController.Play(currentItem.baseClass.aimReturnSound, _transform);
		startRoutine(endAimReturn, 0.3f);
	}

	void endAimReturn()
	{
		aimingReturn = false;
	}

	void meleeAttack(InvItem weapon)
	{
		// Refused while a swing is in progress or when stamina is below the weapon's drain.
		if (attacking || stamina < weapon.staminaAttackDrain)
			return;
		attacking = true;
		if (!Core.noStaminaDrain)
			stamina -= weapon.staminaAttackDrain / enduranceModifier;
		AudioController.Play(weapon.attackSound, _transform);
		playAnim("Attack");
		// The hit lands 0.2 seconds in and attacking clears at 0.5, so swings are at least 0.5
		// seconds apart.
		startRoutine(meleeHit, 0.2f);
		startRoutine(endAttack, 0.5f);
	}

	/// <summary>
	/// Hits what stands in the strike area in front of the player, as the creatures' melee sensor.
	/// </summary>
	void meleeHit()
	{
		// The weapon is read when the hit lands, not when the swing started.
		InvItem weapon = currentWeapon();
		bool hitSomething = false;
		// Sphere of radius 40 centred 50 units ahead of the player.
		Collider[] cols = Physics.OverlapSphere(_transform.position + flatForward() * 50f, 40f);
		List<GameObject> hitObjects = new List<GameObject>();
		for (int i = 0; i < cols.Length; i++)
		{
			Door door = Door.getDoorScript(cols[i].transform);
			// Door colliders resolve to the door's object, and hitObjects limits every object to
			// one hit even with several colliders.
			GameObject go = door != null ? door.gameObject : cols[i].gameObject;
			if (go == gameObject || hitObjects.Contains(go))
				continue;
			hitObjects.Add(go);
			if (hitTarget(go, weapon.damage * strengthModifier, weapon.barricadeDamage, weapon.canCutInHalf))
				hitSomething = true;
		}
		// Durability drains once per swing that hit anything, not per target.
		if (hitSomething && !InvItemClass.isNull(currentItem))
			currentItem.drainDurability(weapon.damageDurabilityDrain * durabilityModifier);
	}

	bool hitTarget(GameObject go, float damage, int objectDamage, bool canCutInHalf)
	{
		// Checks in order: character, door, window, destructible item; returns whether anything
		// took damage, and dead characters take none.
		CharBase charBase = go.GetComponent<CharBase>();
		if (charBase != null)
		{
			if (!charBase.alive)
				return false;
			// Characters take the scaled damage; doors, windows and items take objectDamage
			// instead.
			charBase.getHit(damage, _transform, canCutInHalf, true, true);
			return true;
		}
		Door door = Door.getDoorScript(go.transform);
		if (door != null)
		{
			door.getHit(objectDamage, _transform);
			return true;
		}
		Window window = go.GetComponent<Window>();
		if (window != null)
		{
			window.getHit(objectDamage, true);
			return true;
		}
		Item item = go.GetComponent<Item>();
		if (item != null && item.destructible && !item.destroyed)
		{
			item.getHit(objectDamage);
			return true;
		}
		return false;
	}

	void endAttack()
	{
		attacking = false;
	}

	void shoot(InvItem weapon)
	{
		if (Time.time < nextShotTime)
			return;
		// The fire-rate timer starts even when the clip is empty, so empty clicks also repeat at
		// fireRate.
		nextShotTime = Time.time + weapon.fireRate;
		if (currentItem.ammo <= 0)
		{
			AudioController.Play(weapon.emptyClipSound, _transform);
			return;
		}
		currentItem.ammo--;
		AudioController.Play(weapon.attackSound, _transform);
		// Every shot alerts characters within 2000 units.
		Character.alertInArea(_transform.position, 2000f, true, 1f, true);
		// At least one ray per shot, each with its own random spread.
		for (int p = 0; p < Mathf.Max(1, weapon.projectileAmount); p++)
		{
			// Heading is the facing plus a uniform offset in [-currentAim, currentAim]; at
			// currentAim 10 a ray can stray 10 degrees either side.
			Vector3 dir = Quaternion.Euler(0f, _transform.eulerAngles.y + Random.Range(-currentAim, currentAim), 0f) * Vector3.forward;
			// Range 3000 on all layers; the nearest non-trigger collider other than the player is
			// the one hit.
			RaycastHit[] hits = Physics.RaycastAll(_transform.position, dir, 3000f);
			GameObject target = null;
			float closest = float.MaxValue;
			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].transform != _transform && !hits[i].collider.isTrigger && hits[i].distance < closest)
				{
					closest = hits[i].distance;
					target = hits[i].collider.gameObject;
				}
			}
			if (target != null)
				hitTarget(target, weapon.damage * strengthModifier, weapon.barricadeDamage, false);
		}
		// Recoil widens the spread after the shot, capped at maxAim.
		currentAim = Mathf.Min(currentAim + weapon.recoilAmount, weapon.maxAim);
		// Durability drains per shot, whether or not anything was hit.
		currentItem.drainDurability(weapon.damageDurabilityDrain * durabilityModifier);
		currentItem.refresh();
	}

	/// <summary>
	/// Fills the clip from the ammo carried.
	/// </summary>
	void reload()
	{
		InvItem weapon = currentItem.baseClass;
		// Nothing happens with a full clip or without ammo of the weapon's type.
		if (currentItem.ammo >= weapon.clipSize || Core.Inventory.haveItemAmountInPlayer(weapon.ammoType) <= 0)
			return;
		if (aiming)
			stopAiming();
		reloading = true;
		AudioController.Play(weapon.reloadSound, _transform);
		// Ammo moves only when endReload runs 1.5 seconds later.
		startRoutine(endReload, 1.5f);
	}

	void endReload()
	{
		reloading = false;
		if (InvItemClass.isNull(currentItem))
			return;
		// Takes the smaller of what's missing and what's carried: clip 6 with 2 loaded and 3
		// carried takes 3, leaving 5.
		int taken = Mathf.Min(currentItem.baseClass.clipSize - currentItem.ammo, Core.Inventory.haveItemAmountInPlayer(currentItem.baseClass.ammoType));
		Core.Inventory.removeItemAmountFromPlayer(currentItem.baseClass.ammoType, taken);
		currentItem.ammo += taken;
		currentItem.refresh();
	}

	// ---------- DRAGGING ----------

	public void startDragging(Item item)
	{
		// While dragging, move halves speed and canRun refuses running.
		itemBeingDragged = item;
		dragging = true;
		startingDragging = true;
		running = false;
		startRoutine(endStartingDragging, 0.3f);
	}

	void endStartingDragging()
	{
		startingDragging = false;
	}

	public void stopDragging()
	{
		endingDragging = true;
		dragging = false;
		itemBeingDragged = null;
		startRoutine(endEndingDragging, 0.3f);
	}

	void endEndingDragging()
	{
		endingDragging = false;
	}

	// ---------- TIMED ACTIONS ----------

	void startProgressBar(float time, Transform follow)
	{
		// Only one bar exists: a running one is stopped before the new one is created.
		if (progressBar != null)
			progressBar.stop();
		progressBar = Core.AddPrefab("UI/ProgressBar", follow.position, Quaternion.Euler(90f, 0f, 0f)).GetComponent<ProgressBar>();
		// The bar follows the given transform and reports back to this player when full.
		progressBar.parent = follow;
		progressBar.player = this;
		progressBar.time = time;
		halt();
		// freezeConstraints comes from the base class and holds the rigidbody still for the
		// action.
		GetComponent<Rigidbody>().constraints = freezeConstraints;
	}

	public void interruptProgressBar()
	{
		if (progressBar != null)
			progressBar.stop();
		// Drops the bar and hammering; the other action flags are left as they are.
		progressBar = null;
		hammering = false;
	}

	public void interruptAllActions()
	{
		interruptProgressBar();
		if (dragging && itemBeingDragged != null)
			itemBeingDragged.stopDragging();
		if (aiming)
			stopAiming();
		running = false;
	}

	/// <summary>
	/// Called by the progress bar when it fills: finishes the action that started it. The bar then
	/// clears the action flags itself.
	/// </summary>
	public void progressBarCompleted()
	{
		// Cleared first so canControl no longer sees a live bar.
		progressBar = null;
		if (crafting)
		{
			craftingRecipes.doCraft(craftingRecipe);
			Core.Crafting.refreshRecipes();
		}
		if (disarmingTrap && itemBeingDisarmed != null)
		{
			// A trap may go off instead; a container being searched always opens.
			Trigger trigger = itemBeingDisarmed.GetComponent<Trigger>();
			// The disarm fails when Random.value exceeds disarmChance: at 0.7 about 30 percent
			// fail; items without a Trigger or with canDisarm off always disarm.
			if (trigger != null && trigger.canDisarm && Random.value > itemBeingDisarmed.disarmChance)
				itemBeingDisarmed.failDisarm();
			else
				itemBeingDisarmed.disarm();
			itemBeingDisarmed = null;
		}
		if (placingItem && proxyItem != null)
			placeItem();
		if (constructing && constructionTarget != null)
			finishConstruction();
	}

	public void craftInvItem(CraftingRecipes r, CraftingRecipes.Recipe recipe)
	{
		craftingRecipes = r;
		craftingRecipe = recipe;
		crafting = true;
		// The crafting bar follows the cursor rather than the player.
		startProgressBar(r.craftTime, cursor.transform);
	}

	/// <summary>
	/// Searching a container that takes time; disarm() then opens it.
	/// </summary>
	public void doDisarm(Item item)
	{
		itemBeingDisarmed = item;
		disarmingTrap = true;
		deselectObject();
		startProgressBar(item.disarmTime, _transform);
	}

	public void attemptToDisarm(Item item)
	{
		// The item reacts before the timed search starts.
		item.startBeingDisarmed(_transform);
		doDisarm(item);
	}

	void startPlacing()
	{
		// The preview decides whether placing is allowed; placing takes one second.
		if (!proxyItem.canPlace)
			return;
		placingItem = true;
		startProgressBar(1f, _transform);
	}

	void placeItem()
	{
		Transform proxy = proxyItem.transform;
		// Spawns at the preview's pose and registers the result for saving.
		GameObject placed = Core.AddPrefab(currentItem.baseClass.item, proxy.position, proxy.rotation);
		Core.addToSaveable(placed, true);
		InvItemClass item = currentItem;
		removeProxyItem();
		// One is taken from the stack; if any remain, switchToItem builds a new preview.
		item.removeAmount(1);
		// The next one of the stack is ready to place straight away.
		if (!InvItemClass.isNull(item))
			switchToItem(item, false);
	}

	/// <summary>
	/// Builds the construction chosen in the menu on the object it was opened for: doors and
	/// windows get hammered, constructibles take their option's time.
	/// </summary>
	public void initiateConstruction()
	{
		constructionTarget = Core.ConstructionMenu.selectedObject;
		constructing = true;
		doneBuilding = false;
		// Anything without a Constructible gets 3 seconds of hammering.
		float time = 3f;
		Constructible constructible = constructionTarget.GetComponent<Constructible>();
		if (constructible != null)
			time = constructible.getSelectedOption().constructTime;
		else
			hammering = true;
		startProgressBar(time, _transform);
	}

	void finishConstruction()
	{
		ConstructionIcon construction = Core.ConstructionMenu.currentConstruction;
		Constructible constructible = constructionTarget.GetComponent<Constructible>();
		if (constructible != null)
		{
			// Constructibles go through construct(); materials are taken here only for doors and
			// windows.
			constructible.construct();
		}
		else
		{
			for (int i = 0; i < construction.requirements.Count; i++)
				Core.Inventory.removeItemAmountFromPlayer(construction.requirements[i].type, construction.requirements[i].amount);
			Door door = Door.getDoorScript(constructionTarget);
			Window window = constructionTarget.GetComponent<Window>();
			if (door != null)
			{
				// Only the third hammering pass applies the barricade (or dismantles or rebuilds).
				for (int i = 0; i < 3; i++)
					door.barricade(true);
			}
			else if (window != null)
			{
				// The type dismantle removes the window's barricade; any other type barricades it
				// at full health.
				if (construction.type == "dismantle")
				{
					window.destroyBarricade();
				}
				else
				{
					window.barricaded = true;
					window.playerBarricade = true;
					window.barricadeHealth = window.barricadeMaxHealth;
				}
				doneBuilding = true;
			}
		}
		hammering = false;
		constructionTarget = null;
	}

	// ---------- HEALTH AND HARM ----------

	protected override void updateHealthBar()
	{
		// Scales the bar's X by the health fraction clamped to 0..1; a zero maxHealth leaves it
		// unchanged.
		if (maxHealth > 0f)
			Core.UI.healthBarFull.scale = new Vector3(Mathf.Clamp01(health / maxHealth), 1f, 1f);
	}

	public override void getHit(float damage)
	{
		// A normal hit that can't interrupt and has no attacker.
		getHit(damage, null, false, false, false, true, false);
	}

	public void getHit(float damage, Vector2 direction, bool canInterrupt)
	{
		// direction is not used; this hit may interrupt and shows the red screen.
		getHit(damage, null, false, false, canInterrupt, true, true);
	}

	public override void getHit(float damage, Transform attackerTransform, bool CanCutInHalf, bool byPlayer, bool canInterrupt, bool normalHit = true, bool showRedScreen = false)
	{
		// Ignored once dead or dying, so overlapping hits don't kill twice.
		if (!alive || dying)
			return;
		// Armor scales damage: 20 at armorModifier 0.25 deals 15; a modifier of 1 or more deals 0.
		damage = Mathf.Max(damage * (1f - armorModifier), 0f);
		health -= damage;
		if (normalHit)
		{
			// Normal hits fire onGetAttacked and wear armor by the reduced damage.
			Core.sendTriggerInfo(gameObject, EventTrigger.Type.onGetAttacked, false);
			Core.Inventory.damageArmorItems(damage);
		}
		if (normalHit || showRedScreen)
			Core.UI.bloodOverlayHit(new Color(1f, 0f, 0f, 0f));
		if (health <= 0f)
		{
			// With Core.canDie off, health floors at 1 instead.
			if (Core.canDie)
				die();
			else
				health = 1f;
			return;
		}
		if (canInterrupt)
		{
			gettingHit = true;
			interruptAllActions();
			startRoutine(recoverFromHit, 0.4f);
		}
	}

	void recoverFromHit()
	{
		gettingHit = false;
	}

	/// <summary>
	/// The player falls, and after a while wakes up at a respawn point with full health.
	/// </summary>
	void die()
	{
		// Actions and menus close before effects are cleared and callbacks run; respawn follows
		// 3.5 seconds later, after the 3 second fade to black.
		health = 0f;
		alive = false;
		dying = true;
		halt();
		interruptAllActions();
		closePopups();
		if (openedItemInventory != null)
			openedItemInventory.hide();
		// The loop runs over a snapshot while effects are deleted.
		CharacterEffect[] active = effects.activeEffects.ToArray();
		for (int i = 0; i < active.Length; i++)
			effects.deleteThisTypeOfEffect(active[i].type);
		hungry = false;
		stopRoutine(waitToHungerDamage, true);
		playAnim("Death");
		skills.onPlayerDeath();
		Core.SkillPointsMenu.onPlayerDeath();
		if (onPlayerDeathDelegate != null)
			onPlayerDeathDelegate();
		Core.UI.tweenBlackScreenTop(new Color(0f, 0f, 0f, 1f), 3f);
		startRoutine(respawn, 3.5f);
	}

	void respawn()
	{
		// Spawn choice: a random spawn for the biome at the death position, else the player base's
		// PlayerSpawn child, else the death spot.
		Vector3 pos = _transform.position;
		if (Core.WorldGenerator != null)
		{
			Biome biome = Biome.getBiomeAtPos(pos);
			PlayerSpawn spawn = biome != null ? Core.WorldGenerator.getRandomPlayerSpawn(biome.type) : null;
			if (spawn != null)
				pos = spawn.transform.position;
			else if (Core.WorldGenerator.playerBase != null)
				pos = Core.WorldGenerator.playerBase.transform.Find("PlayerSpawn").position;
			Core.WorldGenerator.respawnAllEnemies();
		}
		teleportTo(pos);
		alive = true;
		dying = false;
		health = maxHealth;
		stamina = maxStamina;
		charactersAttackingMe.Clear();
		checkInCombatChars();
		// Respawning ends with the same wake-up as after sleep.
		endingSleep = true;
		performingAction = true;
		Core.UI.tweenBlackScreenTop(new Color(0f, 0f, 0f, 0f), 1f);
	}

	public void checkInCombatChars()
	{
		// The null test also drops destroyed characters.
		charactersAttackingMe.RemoveAll(c => c == null || !c.alive);
		if (charactersAttackingMe.Count > 0)
			Core.Controller.enterCombatMusic();
		else
			Core.Controller.leaveCombatMusic();
	}

	public void startPreHunger()
	{
		effects.activate(CharacterEffectType.preHunger, 0f, 0f);
	}

	/// <summary>
	/// Started by the hunger effect: the player loses health until fed.
	/// </summary>
	public void startHunger()
	{
		// Repeated calls while hungry change nothing.
		if (hungry)
			return;
		hungry = true;
		effects.deleteThisTypeOfEffect(CharacterEffectType.preHunger);
		Core.UI.startTweeningHealthBar();
		startRoutine(waitToHungerDamage, 0.2f);
	}

	public void endHunger()
	{
		hungry = false;
		fedToday = true;
		// Stops the hunger damage routine and removes both hunger effects.
		stopRoutine(waitToHungerDamage, true);
		effects.deleteThisTypeOfEffect(CharacterEffectType.hunger);
		effects.deleteThisTypeOfEffect(CharacterEffectType.preHunger);
	}

	// ---------- PROGRESS ----------

	public void gainExp(int amount)
	{
		experience += amount;
	}

	public void setExperienceMachine(ExperienceMachine machine)
	{
		experienceMachine = machine;
	}

	/// <summary>
	/// The player's part of the save. Max health, max stamina, run speed and the other skill
	/// modifiers are not stored: restoring the skills applies their bonuses again.
	/// </summary>
	public class SaveState
	{
		/// <summary>
		/// Position and rotation are stored as plain float arrays through Helpers.
		/// </summary>
		public float[] position;
		public float[] rotation;
		public float health;
		public float stamina;
		public float experience;
		public int currentLevel;
		public int skillPoints;
		public PlayerSkills.SaveState skillsS;
		public CharacterEffects.SaveState effectsS;
		public List<string> recipes = new List<string>();
		public bool firstPlay;
		public bool fedToday;
		public bool hungry;
		public bool ignoreNightSickness;
		public bool isAntagonist;
		/// <summary>
		/// -1 means no machine was linked.
		/// </summary>
		public int experienceMachineID = -1;

		public SaveState()
		{
		}

		/// <summary>
		/// Recipes are stored by their InvItem type; null entries are skipped.
		/// </summary>
		public SaveState(Player p)
		{
			position = Helpers.toSimpleVect3(p._transform.position);
			rotation = Helpers.toSimpleRot(p._transform.rotation);
			health = p.health;
			stamina = p.stamina;
			experience = p.experience;
			currentLevel = p.currentLevel;
			skillPoints = p.skills.SkillPoints;
			skillsS = new PlayerSkills.SaveState(p.skills);
			effectsS = new CharacterEffects.SaveState(p.effects);
			for (int i = 0; i < p.recipes.Count; i++)
			{
				if (p.recipes[i] != null)
					recipes.Add(p.recipes[i].GetComponent<InvItem>().type);
			}
			firstPlay = p.firstPlay;
			fedToday = p.fedToday;
			hungry = p.hungry;
			ignoreNightSickness = p.ignoreNightSickness;
			isAntagonist = p.isAntagonist;
			if (p.experienceMachine != null)
				experienceMachineID = Core.getIDFrom(p.experienceMachine.gameObject);
		}

		/// <summary>
		/// First pass, before the inventories load: the skills go first, since they can add the
		/// slots the inventories fill. fromPlayerFile (the debug player file) keeps the position.
		/// </summary>
		public void loadValues(bool fromPlayerFile)
		{
			Player p = Core.Player;
			skillsS.loadValues(p.skills);
			p.skills.SkillPoints = skillPoints;
			if (!fromPlayerFile)
			{
				p._transform.position = Helpers.fromSimpleVect3(position);
				p._transform.rotation = Helpers.fromSimpleRot(rotation);
			}
			// Capped at the maxima the restored skills produce.
			p.health = Mathf.Min(health, p.maxHealth);
			p.stamina = Mathf.Min(stamina, p.maxStamina);
			p.experience = experience;
			p.currentLevel = currentLevel;
			p.recipes.Clear();
			for (int i = 0; i < recipes.Count; i++)
			{
				// Types that no longer resolve to recipes are left out.
				CraftingRecipes r = Core.itemDB.getRecipes(recipes[i], false);
				if (r != null)
					p.recipes.Add(r);
			}
			p.firstPlay = firstPlay;
			p.fedToday = fedToday;
			p.ignoreNightSickness = ignoreNightSickness;
			p.isAntagonist = isAntagonist;
			// Restoring the hunger effect starts the hunger again; hunger outlasting its effect too.
			effectsS.loadValues(p.effects);
			if (hungry)
				p.startHunger();
		}

		/// <summary>
		/// Second pass, once every saved object exists again.
		/// </summary>
		public void loadValues2()
		{
			// A missing object leaves the machine null.
			GameObject machine = Core.getGOFromID(experienceMachineID);
			Core.Player.experienceMachine = machine != null ? machine.GetComponent<ExperienceMachine>() : null;
		}
	}
}
