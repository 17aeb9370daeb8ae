/*
 * Runs one AI creature: seeing, hearing, walking between waypoints, chasing, fleeing, attacking,
 * eating lures and dying, all expressed as a Behaviour value plus many boolean flags. Start
 * launches periodic routines (canSeeEnemy, checkForCharactersInViewRange, checkStuff and others)
 * that update target and the sight flags. Each frame, Update calls getMoveSpeed and processAnims,
 * which turn the current behaviour and flags into an AIPath speed and a clip name. tk2d animation
 * callbacks feed back in: frame events go through checkFrameTrigger to play sounds, spawn melee
 * sensors and push the body, and clip completion goes to OnAniFinish, which clears the flags the
 * clip stood for. A queue of Activity objects can script the character, and SaveState copies its
 * persistent fields out and back in. transform.up serves as the facing direction throughout,
 * because characters are rotated 90 degrees about X to lie on the XZ plane.
 */
using UnityEngine;
using PathologicalGames;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

/// <summary>
/// Many members used here are inherited rather than declared in this class: health, stamina and
/// their maxima, alive, isActive, faction, speedModifier, groundType, immobilised, the beartrap
/// flags, wantToJumpThroughWindow, touchedJumpableObject, the rigidbody constraint presets and the
/// startRoutine/stopRoutine/isRoutineActive helpers.
/// </summary>
public class Character : CharBase
{
  /// <summary>
  /// Snapshot of the fields that persist across a save. The one-argument constructor reads them
  /// from a live Character and loadValues writes them back. Waypoints are stored as IDs through
  /// Helpers.getIDsFrom and turned back into components with Helpers.getComponentsFromIDs.
  /// </summary>
  public class SaveState
  {
    public bool alive;
    public bool sleeping;
    public bool dontMove;
    public bool isActive;
    public float health;
    public bool usesInsideWaypoints;
    public bool customWaypoints;
    public bool noWaypoints;
    public string deathAnim;
    public bool nocturnal;
    /// <summary>
    /// Stays an empty list when the character has noWaypoints, because the constructor then skips
    /// filling it.
    /// </summary>
    public List<int> waypointIDs = new List<int>();

    /// <summary>
    /// Leaves every field at its default, with an empty waypointIDs list.
    /// </summary>
    public SaveState()
    {
    }

    public SaveState(Character character)
    {
      alive = character.alive;
      sleeping = character.sleeping;
      // A character tied to a baseLocation, carrying an NPC component or flagged alwaysActive is
      // stored as active whatever its current isActive, so loadValues re-enables its components.
      if (character.baseLocation != null || character.GetComponent<NPC>() || character.alwaysActive) 
        isActive = true;
      else
        isActive = character.isActive;
      
      health = character.health;
      usesInsideWaypoints = character.usesInsideWaypoints;
      customWaypoints = character.usesCustomWaypoints;
      deathAnim = character.deathAnim;
      nocturnal = character.nocturnal;
      noWaypoints = character.noWaypoints;
      // noWaypoints characters wander on a waypoint generated in Start, so no IDs are saved for
      // them.
      if (!character.noWaypoints)
        waypointIDs = Helpers.getIDsFrom(character.waypoints);
    }

    /// <summary>
    /// A null character is ignored. sleeping is assigned before enableComponents runs, so when
    /// components are enabled the sleeping idle loop is chosen instead of the normal one.
    /// </summary>
    public void loadValues(Character character)
    {
      if (!(character != null))
        return;
      character.alive = alive;
      character.sleeping = sleeping;
      character.health = health;
      character.usesInsideWaypoints = usesInsideWaypoints;
      character.usesCustomWaypoints = customWaypoints;
      character.deathAnim = deathAnim;
      character.nocturnal = nocturnal;
      character.noWaypoints = noWaypoints;
      // enableComponents returns early for dead or dummy characters, so the saved isActive has no
      // effect on them.
      if (isActive)
        character.enableComponents(true);
      else
        character.enableComponents(false);
      // With noWaypoints set, the character's current waypoints list is left untouched.
      if (character.noWaypoints)
        return;
      character.waypoints = Helpers.getComponentsFromIDs<Waypoint>(waypointIDs);
    }
  }

  /// <summary>
  /// Coarse AI mode held in behaviour and changed through setBehaviour. getMoveSpeed and
  /// processAnims branch on it every frame.
  /// </summary>
  public enum Behaviour
  {
    idle = 100,
    walking = 200,
    running = 300,
    defensive = 400,
    chasingTarget = 500,
    escaping = 600,
    listening = 700,
  }

  public enum State
  {
    alive,
  }

  [HideInInspector]
  public bool showAttacksEditor;
  /// <summary>
  /// Order matters: the attack at index i plays the clip Attack{i+1} in chooseAttack, so this list
  /// has to line up with the animation library.
  /// </summary>
  public List<Character.Attack> attacks = new List<Character.Attack>();
  /// <summary>
  /// The attack most recently picked by chooseAttack. melee, rangedAttack, spawnProjectile and
  /// startRecoveringFromAttack read its damage, sensor and recoverTime, so it must be set before
  /// any of them runs.
  /// </summary>
  public Character.Attack currentAttack;
  /// <summary>
  /// Queue of scripted tasks. The head (index 0) is the entry that is run and interrupted, and
  /// completed entries are removed.
  /// </summary>
  public List<Character.Activity> activities = new List<Character.Activity>();
  public Character.Activity currentActivity;
  public bool dummy;
  public bool fakeCharacter;
  public bool animationPreview;
  [HideInInspector]
  public bool showEnemyTypesEditor;
  /// <summary>
  /// Per-faction attack switches read by attacksFaction. A faction with no entry is not treated as
  /// an enemy.
  /// </summary>
  public List<Character.EnemyType> enemyTypes = new List<Character.EnemyType>();
  public List<ColliderInfo> deathColliders;
  public int damage;
  public int barricadeDamage;
  public int damage2;
  public int barricadeDamage2;
  public int damage3;
  public int barricadeDamage3;
  public int rangedDamage;
  public bool canCutInHalf;
  /// <summary>
  /// Start raises this to the largest maxAttackDistance among attacks. canAttackTarget uses it, or
  /// wantToRangedAttackDistance for ranged characters, as its range gate.
  /// </summary>
  public int wantToAttackDistance;
  public int wantToRangedAttackDistance;
  /// <summary>
  /// Half-width in degrees of the random yaw spread added to projectiles. For example, accuracy 10
  /// gives up to 10 degrees either side.
  /// </summary>
  public float accuracy;
  /// <summary>
  /// Compared against Vector3.Angle from the facing direction, which measures one side only, so 90
  /// here means a 180 degree cone.
  /// </summary>
  public int fieldOfViewRange = 90;
  /// <summary>
  /// Alert threshold. processAnims raises enemyInSightCounter while an enemy is seen far away, and
  /// escalates through onSeeEnemyNear once the counter passes this value.
  /// </summary>
  public float enemyInSightCounterTarget;
  /// <summary>
  /// Per-second decay of enemyInSightCounter, applied every frame while the counter is positive.
  /// </summary>
  public float enemyInSightCounterFade = 1f;
  /// <summary>
  /// Seconds between stamina running out and regainStamina refilling it.
  /// </summary>
  public float staminaRegenTime;
  /// <summary>
  /// Radius of the view-range scan and of the sight raycasts. nearViewDistance is the distance
  /// under which a seen enemy counts as near.
  /// </summary>
  public int farViewDistance;
  public int nearViewDistance;
  public int chaseSpeed;
  public int idleWalkSpeed;
  /// <summary>
  /// Only lures of this type attract the character in checkForLure.
  /// </summary>
  public LureType lureType;
  public Object projectilePrefab;
  public Object meleeSensorPrefab;
  public Object meleeSensorPrefab2;
  public Object meleeSensorPrefab3;
  public bool aggressive;
  /// <summary>
  /// Main reaction switch, read by onSeeEnemyNear, heardSound and processAnims. calmDown sets it to
  /// neutral, and a hit from the player raises neutral to attackOnSight.
  /// </summary>
  public Aggressiveness aggressiveness;
  public bool defensiveAtNight;
  public AttackType attackType;
  /// <summary>
  /// Chance to flee instead of fighting back when hit, evaluated in getHit.
  /// </summary>
  public Cowardiness cowardiness;
  public bool immobile;
  public bool ethereal;
  public bool walksThroughJumpable;
  public bool talks;
  public bool deaf;
  public bool blind;
  public bool alwaysActive;
  public bool jumper;
  public float wantToJumpDistance;
  public bool onlyJumpWhenPlayerHasMeleeWeapon;
  public bool flier;
  public bool doesNotTriggerTraps;
  /// <summary>
  /// Multiplier on loudness in heardSound. With the default 0.5, a sound of loudness 2 adds 1 to
  /// hearingCounter.
  /// </summary>
  public float hearingQuality = 0.5f;
  public bool usesInsideWaypoints;
  public bool hasMeleeAttack;
  public bool hasRangedAttack;
  public bool needsToAim;
  public bool usesAmmo;
  public int maxAmmo;
  public int currentAmmo;
  public bool skirmisher;
  /// <summary>
  /// Distance under which a skirmisher backs away from its target in processAnims.
  /// </summary>
  public float skirmishDistance;
  public bool randomAttack;
  public bool robber;
  public bool banshee;
  /// <summary>
  /// Lets lures override combat. Such characters still look for lures while chasing and ignore
  /// enemies while heading for or eating one.
  /// </summary>
  public bool veryHungry;
  public bool diesOnBeartrap;
  public bool canOpenDoor;
  public bool canAttackDoor;
  public bool canJump;
  public bool canDodge;
  /// <summary>
  /// Probability in 0..1 used by doIWantToDodge.
  /// </summary>
  public float dodgeChance;
  public bool afraidOfGunshots;
  /// <summary>
  /// When set, checkStuff sends the character back once it is over 1300 units from its spawn point
  /// and its target is over 200 units away.
  /// </summary>
  public bool territorial;
  public bool dontMoveWhenAttacking;
  public bool noWaypoints;
  public bool dontMove;
  public bool usesDefensiveStart;
  public bool damagesAroundMe;
  public int aroundMeDamage;
  public float aroundMeDamageRange;
  public bool forestSpirit;
  public bool randomRunAwayPosition;
  /// <summary>
  /// Distance range for the random flee points used when randomRunAwayPosition is set.
  /// </summary>
  public float runAwayMin;
  public float runAwayMax;
  public bool onlyAttackPlayer;
  public bool dontRecoverFromAttack;
  public bool canBeCutInHalf;
  public bool dontGetInterrupted;
  /// <summary>
  /// waypoints is the full route. availableWaypoints is a working copy: visits during a location
  /// sweep and path failures shrink it, and resetAvailableWaypoints refills it from waypoints.
  /// </summary>
  public List<Waypoint> waypoints = new List<Waypoint>();
  public List<Waypoint> availableWaypoints = new List<Waypoint>();
  public bool usesCustomWaypoints;
  public bool relentlessPursuit;
  /// <summary>
  /// True for two seconds after losing sight of the enemy. During that time the chase follows the
  /// live target instead of the last known position.
  /// </summary>
  private bool tempRelentlessPursuit;
  public bool nocturnal;
  /// <summary>
  /// When set, runAway paths here instead of fleeing in a straight line. Reaching it sets hiding,
  /// whose Hide clip deactivates the object when it finishes.
  /// </summary>
  public GameObject hidingPlace;
  /// <summary>
  /// Marks characters created by the spawner. They are removed when far from the player or when the
  /// player leaves their trigger, and are taken off the spawner's list when they die.
  /// </summary>
  public bool temporarySpawned;
  public bool wantToDespawn;
  public Character.Behaviour behaviour;
  protected Light2D FOV;
  protected Waypoint currentWaypoint;
  public Location baseLocation;
  public Location locationCheckingOut;
  /// <summary>
  /// The holder transform under the base Location. returnToBaseLocation re-parents the character
  /// under it.
  /// </summary>
  public Transform baseCharacters;
  [HideInInspector]
  public Vector3 lastKnownTargetPosition;
  public List<Transform> attachedShadows = new List<Transform>();
  /// <summary>
  /// Attached shadow transforms paired with their starting colours. Start fills this from
  /// attachedShadows so tweenShadows can fade them back to the right colour.
  /// </summary>
  public List<TransformAndColor> attachedShadowsData = new List<TransformAndColor>();
  /// <summary>
  /// What the character currently chases or attacks. It can switch to doors, windows, lures or
  /// other seen characters. superTarget remembers the last transform passed to attackCharacter, so
  /// canSeeEnemy can fall back to it once a door is destroyed or a window is unbarricaded.
  /// </summary>
  public Transform target;
  public Transform superTarget;
  /// <summary>
  /// Refreshed only inside canAttackTarget, so doBeforeJumpAnims and the skirmisher check in
  /// processAnims read the value from the last time it was called.
  /// </summary>
  protected float distanceToTarget;
  public float currentSpeed;
  /// <summary>
  /// Current idle clip. assignIdleClip swaps it between Idle and IdleAggressive, and
  /// playRandomIdleAnim can set it to Idle1 to Idle3.
  /// </summary>
  private string idleAni = "Idle";
  private string attackAni = "Attack1";
  /// <summary>
  /// Fallback turning clips used when there is no start/loop/end set. getIdleAnims replaces them
  /// with RotateLeft and RotateRight when those clips exist.
  /// </summary>
  private string rotateLeftAni = "Idle";
  private string rotateRightAni = "Idle";
  private string rotateLeftAniStart = "RotateLeft_Start";
  private string rotateLeftAniLoop = "RotateLeft_Loop";
  private string rotateLeftAniEnd = "RotateLeft_End";
  private string rotateRightAniStart = "RotateRight_Start";
  private string rotateRightAniLoop = "RotateRight_Loop";
  private string rotateRightAniEnd = "RotateRight_End";
  protected Vector3 rayDirection = Vector3.zero;
  public float recoverFromHitLength = 1.3f;
  /// <summary>
  /// Living characters within view distance, refreshed by checkForCharactersInViewRange.
  /// charactersInSight is the subset canSeeEnemy actually sees and would attack.
  /// </summary>
  public List<Collider> charactersInViewRange = new List<Collider>();
  public List<CharBase> charactersInSight = new List<CharBase>();
  /// <summary>
  /// Height used only by fliers, to scale the sprite and offset the shadow. FlyStart raises it by
  /// 10 per second.
  /// </summary>
  public float altitude;
  public bool cuttingInHalf;
  public bool cutInHalf;
  protected bool dying;
  public bool attacking;
  public bool specialAttacking;
  public bool atWaypoint;
  public bool gettingHit;
  public bool recoveringFromAttack;
  public float recoverFromAttackLength;
  public bool recoveringFromHit;
  public bool lostSightOfEnemy;
  public bool dontRotate;
  public bool waitingToGrowl;
  public bool waitingToLounge;
  public bool lounging;
  public bool agitated;
  public bool turningRight;
  public bool turningLeft;
  public bool jumping;
  public bool dodging;
  public bool eating;
  public bool walking;
  public bool running;
  public bool layingEggs;
  public bool wantToLayEggs;
  public bool sleeping;
  public bool wakingUp;
  private bool wantToWalk;
  private bool wantToRun;
  protected bool startingEating;
  protected bool endingEating;
  public bool hiding;
  public bool headingForLure;
  /// <summary>
  /// Set for 0.5 to 1.5 seconds by beAlerted. While it is set, runAway does not alert others, which
  /// keeps alerts from bouncing back and forth.
  /// </summary>
  public bool isBeingAlerted;
  public bool startingDefensive;
  public bool defensive;
  public bool endingDefensive;
  public bool beartrapDying;
  public bool checkingOutLocation;
  protected GameObject objectBeingEaten;
  public float enemyInSightCounter;
  /// <summary>
  /// Accumulated hearing, kept between 0 and 2. heardSound fills it and processAnims decays it. A
  /// value of 1 or more makes an ordinary sound actionable.
  /// </summary>
  public float hearingCounter;
  /// <summary>
  /// A world position set in Start, or a position local to the parent when the character belongs to
  /// a Location. returnToBaseLocation adds it to the location position, and no-waypoint wandering
  /// centres on it.
  /// </summary>
  protected Vector3 spawnPoint;
  protected Vector3 loungePosition;
  protected Vector3 whereWasPreviously;
  /// <summary>
  /// Clip name chosen for this frame. processAnims overwrites it in priority order and plays it at
  /// the end.
  /// </summary>
  [SerializeField]
  private string ClipToPlay;
  private bool playingAnim;
  public bool aiming;
  public bool aimingReturn;
  public bool aimFinished;
  public bool reloading;
  /// <summary>
  /// One-frame request to start the next clip at a given frame. processAnims uses it and resets it
  /// to zero every frame.
  /// </summary>
  private int frameToContinueFrom;
  public bool flying;
  public bool startingFlight;
  public CharacterSounds sounds;
  public AIPath AIpath;
  protected tk2dBaseSprite sprite;
  public tk2dSpriteAnimator animator;
  public tk2dSpriteAnimation mainClip;
  private int idleAnims;
  private int attackAnims;
  private string deathAnim;
  public Transform shadow;
  public Vector3 shadowOffset;
  public bool rotateShadow;
  public bool hasRotateStartEndAnims;
  public bool startingLeftRotate;
  public bool endingLeftRotate;
  public bool startingRightRotate;
  public bool endingRightRotate;
  /// <summary>
  /// Recomputed by canSeeEnemy on each pass. canSeeEnemyNear also requires the enemy to be within
  /// nearViewDistance.
  /// </summary>
  public bool canSeeEnemyFar;
  public bool canSeeEnemyNear;
  /// <summary>
  /// Method name invoked 0.2 seconds after PlayingAnim is set to false.
  /// </summary>
  public string queuedAction;
  protected Transform _transform;
  public bool loadedFromSave;
  /// <summary>
  /// Records whether the collider was already a trigger before Awake forced it into one, so Start
  /// can restore a solid collider.
  /// </summary>
  public bool colliderIsTrigger;
  private InSightOfPlayer inSightOfPlayer;

  /// <summary>
  /// Marks the head of the queue inactive without removing it, so runNextActivity can start the
  /// same activity again later.
  /// </summary>
  public void interruptCurrentActivity()
  {
    if (activities.Count <= 0)
      return;
    activities[0].isActive = false;
  }

  /// <summary>
  /// Starts the head of the queue unless currentActivity is still running. currentActivity is
  /// dereferenced before the count check, so it must not be null. Activity.run may call
  /// completeActivity, which comes back here to start the next entry.
  /// </summary>
  public void runNextActivity()
  {
    if (currentActivity.isActive)
      return;
    if (activities.Count > 0)
      currentActivity = activities[0];
    else
      return;
    currentActivity.run(this);
  }

  /// <summary>
  /// Only a goToObject activity whose target transform equals the reached transform counts as done.
  /// In every other case it still tries to start the next activity, which does nothing while the
  /// current one stays active.
  /// </summary>
  public void checkIfCompletedActivity(Transform returnedTarget)
  {
    if (currentActivity.isActive && currentActivity.type == Character.Activity.Type.goToObject && 
        (returnedTarget != null && currentActivity.target != null) && (currentActivity.target.transform == returnedTarget))
    {
      activities.Remove(currentActivity);
      currentActivity.isActive = false;
    }
    runNextActivity();
  }

  /// <summary>
  /// Finishes the current activity if it is active and of the given type, then tries to start the
  /// next one.
  /// </summary>
  public void completeActivity(Character.Activity.Type activityType)
  {
    if (currentActivity.isActive && currentActivity.type == activityType)
    {
      activities.Remove(currentActivity);
      currentActivity.isActive = false;
    }
    runNextActivity();
  }

  /// <summary>
  /// Picks a reaction from GO's components in a fixed order. A CharBase is chased, then a Window or
  /// a Door is attacked. Anything else is shot at only when the character has a ranged attack, and
  /// is otherwise ignored.
  /// </summary>
  public void attack(GameObject GO)
  {
    CharBase charBase = GO.GetComponent<CharBase>();
    if (charBase != null)
    {
      attackCharacter(charBase.transform);
    }
    else
    {
      Window window = GO.GetComponent<Window>();
      if (window != null)
      {
        attackWindow(window);
      }
      else
      {
        Door door = GO.GetComponent<Door>();
        if (door != null)
        {
          attackDoor(door);
        }
        else
        {
          if (!hasRangedAttack)
            return;
          target = GO.transform;
          initiateRangedAttack();
        }
      }
    }
  }

  /// <summary>
  /// Inspector-edited attack definition. An attack is usable only when it is not disabled, its
  /// attackInterval has passed since lastTimeAttacked, and the target distance lies strictly
  /// between minAttackDistance and maxAttackDistance.
  /// </summary>
  [System.Serializable]
  public class Attack
  {
    public string name;
    public bool disabled;
    public int minAttackDistance;
    public int maxAttackDistance;
    public int damage;
    public int barricadeDamage;
    public bool isRanged;
    public Object sensor;
    public float recoverTime;
    public float attackInterval;
    public float lastTimeAttacked;

    public Attack()
    {
    }

    /// <summary>
    /// Copies every field except lastTimeAttacked, so the copy's cooldown starts counting from
    /// zero.
    /// </summary>
    public Attack(Character.Attack _attack)
    {
      name = _attack.name;
      disabled = _attack.disabled;
      minAttackDistance = _attack.minAttackDistance;
      maxAttackDistance = _attack.maxAttackDistance;
      damage = _attack.damage;
      barricadeDamage = _attack.barricadeDamage;
      isRanged = _attack.isRanged;
      sensor = _attack.sensor;
      recoverTime = _attack.recoverTime;
      attackInterval = _attack.attackInterval;
    }
  }

  /// <summary>
  /// One scripted task. target can be set in the inspector, or resolved later from a Location
  /// through locationGetObject when getFromLocation is set. bool1 and string1 carry per-type
  /// options: running instead of walking, and the projectile prefab name.
  /// </summary>
  [System.Serializable]
  public class Activity
  {

    public Character.Activity.Type type;
    public GameObject target;
    public float delay;
    public Character thisCharacter;
    public bool isActive;
    public bool getFromLocation;
    public bool bool1;
    public string string1;
    public Location.GetObject locationGetObject;

    /// <summary>
    /// Temporary spawned characters resolve the target against the player's current big location,
    /// and others against the location found from their own transform. It needs thisCharacter,
    /// which run assigns before calling it.
    /// </summary>
    public void assignTarget()
    {
      if (!(getFromLocation && thisCharacter != null))
        return;
      if (thisCharacter.temporarySpawned)
      {
        if (Core.Player.whereAmI.bigLocation != null)
          target = locationGetObject.returnObject(Core.Player.whereAmI.bigLocation, thisCharacter.gameObject);
        else
          Debug.LogError("Player location not found for spawned character " + thisCharacter.name, thisCharacter.gameObject);
      }
      else
        target = locationGetObject.returnObject(Helpers.GetLocation(thisCharacter.transform), thisCharacter.gameObject);
    }

    private bool hasTarget(GameObject go)
    {
      if (target == null)
      {
        Debug.LogError("No activity target for character " + go.name, go);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Marks the activity active and records the owner before calling assignTarget, which needs
    /// thisCharacter. goToObject, attack and throwProjectile log and stop when no target is found.
    /// runAway falls back to fleeing from the player.
    /// </summary>
    public void run(Character _character)
    {
      isActive = true;
      thisCharacter = _character;
      if (target == null)
        assignTarget();
      if (type == Character.Activity.Type.goToObject)
      {
        if (!hasTarget(_character.gameObject))
          return;
        Character.Behaviour destBehaviour = Character.Behaviour.walking;
        if (bool1)
          destBehaviour = Character.Behaviour.running;
        // A Waypoint target goes through gotoNextWaypoint, which also updates currentWaypoint. Any
        // other object is walked to directly.
        Waypoint waypoint = target.GetComponent<Waypoint>();
        if (waypoint != null)
          _character.gotoNextWaypoint(waypoint, destBehaviour);
        else
          _character.goToObject(target.transform, destBehaviour);
      }
      else if (type == Character.Activity.Type.attack)
      {
        if (!hasTarget(_character.gameObject))
          return;
        // The activity stays active after this call, because attack does not complete it.
        _character.attack(target);
      }
      else if (type == Character.Activity.Type.throwProjectile)
      {
        if (!hasTarget(_character.gameObject))
          return;
        // string1 holds the pooled prefab name. runNextActivity assigns currentActivity before
        // calling run, so here it is this activity.
        _character.spawnProjectile(_character.currentActivity.string1, target.transform);
        _character.completeActivity(Character.Activity.Type.throwProjectile);
      }
      else if (type == Character.Activity.Type.runAway)
      {
        if (target == null)
          _character.runAway(Core.Player._transform.position);
        else
          _character.runAway(target.transform.position);
        // With aggressiveness set to flee, later sightings also make the character run away (see
        // onSeeEnemyNear).
        _character.aggressiveness = Aggressiveness.flee;
        _character.completeActivity(Character.Activity.Type.runAway);
      }
      else
      {
        if (type != Character.Activity.Type.wantToDespawn)
          return;
        // checkStuff removes a character flagged wantToDespawn once the player is over 1500 units
        // away or its sprite is fully transparent.
        _character.wantToDespawn = true;
        _character.completeActivity(Character.Activity.Type.wantToDespawn);
      }
    }

    public void interrupt()
    {
      isActive = false;
    }

    public enum Type
    {
      goToObject = 0,
      attack = 100,
      throwProjectile = 200,
      runAway = 300,
      wantToDespawn = 400,
    }
  }

  [System.Serializable]
  public class EnemyType
  {
    public Faction faction;
    public bool attacks;
  }

  /// <summary>
  /// True when either sight flag is set. canSeeEnemy recomputes both.
  /// </summary>
  public bool enemyInSight
  {
    get
    {
      if (canSeeEnemyFar || canSeeEnemyNear)
        return true;
      return false;
    }
  }

  /// <summary>
  /// Setting false fires onFinishedPlayingAnim, which invokes queuedAction. Writes to the
  /// playingAnim field itself, as in playRandomIdleAnim and OnAniFinish, skip that callback.
  /// </summary>
  public bool PlayingAnim
  {
    get
    {
      return playingAnim;
    }
    set
    {
      playingAnim = value;
      if (playingAnim)
        return;
      onFinishedPlayingAnim();
    }
  }

  public string clipToPlay
  {
    get
    {
      return ClipToPlay;
    }
    set
    {
      ClipToPlay = value;
    }
  }

  /// <summary>
  /// Caches components and forces the collider into trigger mode until Start runs.
  /// colliderIsTrigger records whether it was a trigger already, so Start turns only colliders that
  /// were solid back to solid. Characters loaded dead keep the trigger collider.
  /// </summary>
  private void Awake()
  {
    if (GetComponent<Collider>().isTrigger)
      colliderIsTrigger = true;
    else
      GetComponent<Collider>().isTrigger = true;
    _transform = transform;
    sprite = GetComponent<tk2dBaseSprite>();
    if (animator == null)
      animator = GetComponent<tk2dSpriteAnimator>();
    if (AIpath == null)
      AIpath = GetComponent<AIPath>();
    if (sounds == null)
      sounds = GetComponent<CharacterSounds>();
    if (effects == null)
      effects = GetComponent<CharacterEffects>();
    isActive = true;
  }

  /// <summary>
  /// Characters loaded dead jump to the end of their death clip and are stripped down. Live ones
  /// restore the collider, fill health and stamina when they are zero, and subscribe to tk2d
  /// callbacks. Unless they are dummies or previews, they then set up waypoints and start the
  /// periodic routines.
  /// </summary>
  public override void Start()
  {
    if (!alive)
    {
      if (animator != null && !string.IsNullOrEmpty(deathAnim))
      {
        animator.Play(deathAnim);
        // Jumps to the final frame so the corpse shows its end pose without replaying the death.
        animator.PlayFromFrame(animator.CurrentClip.frames.Length - 1);
      }
      die2();
      setDeathCollider();
      destroyComponents();
    }
    else
    {
      if (!colliderIsTrigger)
        GetComponent<Collider>().isTrigger = false;
      // A zero health or stamina is treated as unset and filled from the maximum.
      if (health == 0)
        health = maxHealth;
      if (stamina == 0)
        stamina = maxStamina;
      // Each attached shadow is stored with its starting colour so tweenShadows can fade it out
      // and back. The plain list is then emptied.
      for (int index = 0; index < attachedShadows.Count; ++index)
        attachedShadowsData.Add(new TransformAndColor(attachedShadows[index], attachedShadows[index].GetComponent<tk2dBaseSprite>().color));
      attachedShadows.Clear();
      if (usesAmmo)
        currentAmmo = maxAmmo;
      // Only playing, non-dummy characters subscribe, so animation events never reach edit-mode or
      // dummy instances.
      if (Application.isPlaying && !dummy && animator != null)
      {
        animator.AnimationEventTriggered += animationTriggerListener;
        animator.AnimationCompleted += animationCompleted;
      }
      if (!dummy && !animationPreview)
      {
        setWantToAttackDistance();
        clearNullWaypoints();
        spawnPoint = _transform.position;
        getIdleAnims();
        getDeathAnims();
        // A sleeper is frozen with freezeConstraints and shows the idle clip until processAnims
        // switches it to Sleeping. The Wakeup clip's completion later restores normalConstraints.
        if (sleeping)
        {
          if (GetComponent<Rigidbody>() != null)
            GetComponent<Rigidbody>().constraints = freezeConstraints;
          ClipToPlay = idleAni;
        }
        else
          walking = true;
        if (Application.isPlaying)
        {
          if (target != null)
            attackCharacter(target);
          if (!isRoutineActive("waitToPlayIdleAnim"))
            startRoutine(waitToPlayIdleAnim, 1f, 5f, false);
          // Repeating routines with interval bounds: sight 0.5 to 1, housekeeping 2.5 to 3.5,
          // view-range scan 0.7 to 1, plus the ground and graph-penalty checks.
          startRoutine(canSeeEnemy, 0.5f, 1f, true);
          startRoutine(checkStuff, 2.5f, 3.5f, true);
          startRoutine(checkForCharactersInViewRange, 0.7f, 1f, true);
          startRoutine(checkGround, 0.4f, 0.6f, true);
          startRoutine(waitToUpdateGraphPenalty, 0.8f, 1.2f, true);
          prepareIdleSound();
          clearNullWaypoints();
          // A no-waypoint wanderer gets one private Waypoint instance.
          // noWaypointsGetRandomPositionAroundMe moves that instance around spawnPoint instead of
          // choosing among several.
          if (noWaypoints && !dontMove)
          {
            waypoints.Clear();
            waypoints.Add(Core.AddPrefab("Waypoints/Waypoint", Vector3.zero, Quaternion.identity, Core.WaypointsHolder, false).GetComponent<Waypoint>());
          }
          // A character nested two levels under a Location (Location, then holder, then character)
          // adopts it as baseLocation and remembers the holder for returnToBaseLocation. If it has
          // no waypoints of its own, it takes the location's inside or outside waypoints.
          if (_transform.parent != null && _transform.parent.parent != null)
          {
            Location location = _transform.parent.parent.GetComponent<Location>();
            if (location != null)
            {
              baseLocation = location;
              spawnPoint = _transform.localPosition;
              baseCharacters = _transform.parent;
              if (waypoints.Count == 0)
              {
                if (usesInsideWaypoints)
                  setWaypoints(location.waypointsInside);
                else
                  setWaypoints(location.waypoints);
              }
            }
            else if (Core.loadingGame)
              Core.WorldGrid.registerToNode(gameObject, WorldGrid.Cullable.Type.moveable);
          }
          // dontMove overrides any route. The list is emptied, and returnToCurrentWaypoint then
          // only nudges the character in place.
          if (dontMove)
            waypoints.Clear();
          // Any waypoint left at this point, including the generated one for noWaypoints, marks
          // the route as custom. That stops lostEnemy and waitAfterReachingWaypoint from sending
          // the character to check out locations.
          if (waypoints.Count > 0)
            usesCustomWaypoints = true;
          // Re-applying the list filters out null and typed waypoints and refills
          // availableWaypoints.
          setWaypoints(waypoints);
        }
        // Characters already chasing or escaping, for example after attackCharacter above, keep
        // that behaviour. The rest head for their nearest waypoint, except spawned characters that
        // want to lay eggs, which wait for onSpiderSpawn to send them.
        if (behaviour != Character.Behaviour.chasingTarget && behaviour != Character.Behaviour.escaping)
        {
          if (temporarySpawned)
          {
            isActive = true;
            if (!wantToLayEggs)
              returnToCurrentWaypoint(false);
          }
          else
          {
            setBehaviour(Character.Behaviour.idle, false);
            if (AIpath)
              returnToCurrentWaypoint(false);
          }
        }
        // Forest spirits teleport near their target periodically and flag themselves for despawn
        // after 20 to 40 seconds.
        if (forestSpirit)
        {
          startRoutine(waitToTeleport, 8f, 15f, true);
          startRoutine(waitToWantToDespawn, 20f, 40f, false);
        }
        if (damagesAroundMe)
          startRoutine(waitToDamageAroundMe, 0.9f, 1.1f, true);
        // Banshees also react to the player's view of them through InSightOfPlayer events, not
        // only through the sight scan.
        if (banshee)
        {
          inSightOfPlayer = GetComponent<InSightOfPlayer>();
          if (inSightOfPlayer != null)
          {
            inSightOfPlayer.onInSightOfPlayer += onBansheeSeePlayer;
            inSightOfPlayer.onOutOfSightOfPlayer += onBansheeOutOfSightOfPlayer;
          }
        }
      }
    }
  }

  /// <summary>
  /// Targets the player and repeats itself after 0.5 seconds through checkIfInSightOfPlayer while
  /// the player keeps seeing it. The overlay fades in by distance: alpha = clamp(50 / distance, 0,
  /// 0.5), so 200 units gives 0.25 and anything within 100 units gives the maximum 0.5.
  /// </summary>
  private void onBansheeSeePlayer()
  {
    if (!alive)
      return;
    target = Core.Player._transform;
    startRoutine(checkIfInSightOfPlayer, 0.5f, false);
    bansheeAgitated();
    if (behaviour != Character.Behaviour.defensive)
      goToPos(Core.Player._transform, Character.Behaviour.walking);
    Core.UI.initBansheeOverlay();
    Core.tweenAlpha(Core.UI.bansheeOverlay.gameObject, Mathf.Clamp(50f / Core.trueDistance(_transform.position, Core.Player._transform.position), 0f, 0.5f), 0.5f, true);
  }

  /// <summary>
  /// Shows the SightLight child and starts one agitated sound on the player. The sound is kept in
  /// bansheeAgitatedSoundAO, so a second banshee does not start another. It also shakes the camera
  /// with strength 1200 / distance, for example 3 at 400 units.
  /// </summary>
  private void bansheeAgitated()
  {
    if (!alive)
      return;
    transform.Find("SightLight").gameObject.SetActive(true);
    if (Core.Player.bansheeAgitatedSoundAO == null)
      Core.Player.bansheeAgitatedSoundAO = AudioController.Play("banshee_agitated_player", Core.Player._transform);
    Core.CamMain.shake(0.5f, 1200f / Core.trueDistance(transform, Core.Player._transform));
  }

  /// <summary>
  /// Undoes bansheeAgitated and fades the overlay out, but keeps walking toward the player's
  /// current position.
  /// </summary>
  private void onBansheeOutOfSightOfPlayer()
  {
    goToPos(Core.Player._transform, Character.Behaviour.walking);
    if (Core.Player.bansheeAgitatedSoundAO != null)
    {
      Core.Player.bansheeAgitatedSoundAO.Stop(1f);
      Core.Player.bansheeAgitatedSoundAO = null;
    }
    transform.Find("SightLight").gameObject.SetActive(false);
    Core.UI.initBansheeOverlay();
    Core.tweenAlpha(Core.UI.bansheeOverlay.gameObject, 0f, 0.5f, true);
    Core.UI.wantToRemoveBansheeOverlay();
  }

  /// <summary>
  /// Continues the 0.5 second loop started in onBansheeSeePlayer only while the player still sees
  /// this banshee. Otherwise the loop ends.
  /// </summary>
  private void checkIfInSightOfPlayer()
  {
    if (!(Core.Player.isInSight(transform) && banshee))
      return;
    onBansheeSeePlayer();
  }

  /// <summary>
  /// Called by the PathologicalGames pool when this instance is spawned. initialize is invoked by
  /// name one second later.
  /// </summary>
  private void OnSpawned()
  {
    Invoke("initialize", 1f);
  }

  /// <summary>
  /// Destruction in edit mode is ignored. Otherwise it unregisters from the player's attackers and
  /// from any location being checked out, and a forest spirit clears the chase flag and fades its
  /// music.
  /// </summary>
  public override void OnDestroy()
  {
    if (!Application.isPlaying)
      return;
    if (forestSpirit)
    {
      Core.chasedByForestSpirit = false;
      AudioController.Stop("my_heaven", 10f);
    }
    removeAttachedGameObjects();
    removeFromPlayerAttackers();
    removeCheckingOutFromLocation();
    // A creature that died already freed its night slot in die2.
    if (!nocturnal || !alive)
      return;
    Core.CharacterSpawner.removeFromNightChars(this);
  }

  /// <summary>
  /// Disabling the object, for example in returnToBaseLocation or when the Hide clip ends, also
  /// removes it from the player's combat list.
  /// </summary>
  private void OnDisable()
  {
    removeFromPlayerAttackers();
  }

  private void OnEnable()
  {
    if (dummy)
      return;
    if (Core.randomGeneration && baseLocation != null)
      enableComponents(true);
  }

  /// <summary>
  /// Makes the character attack on sight from now on and starts a chase of the player.
  /// </summary>
  public void attackPlayer()
  {
    if (dummy)
      return;
    aggressiveness = Aggressiveness.attackOnSight;
    attackCharacter(Core.Player._transform);
  }

  /// <summary>
  /// A sleeping character only starts waking on the first call, and a later call does the chase.
  /// Otherwise it stops eating and seeking lures, turns on attacks against the target's faction,
  /// and chases with lastKnownTargetPosition set to the target's current position.
  /// </summary>
  public void attackCharacter(Transform destTransform)
  {
    if (destTransform == null)
      return;
    CharBase charBase = destTransform.GetComponent<CharBase>();
    if (charBase == null)
      return;
    if (sleeping)
    {
      wakeup();
      return;
    }
    eating = false;
    headingForLure = false;
    // modifyAttackFaction matches by faction name, so every enemyTypes entry for that faction is
    // switched on.
    modifyAttackFaction(charBase.faction.ToString(), true);
    target = destTransform;
    if (!(destTransform != null))
      return;
    lastKnownTargetPosition = destTransform.position;
    if (AIpath != null)
      AIpath.setTarget(destTransform);
    // setBehaviour ignores the switch while lounging, attacking or dodging, but target, path
    // target and superTarget are still updated.
    setBehaviour(Character.Behaviour.chasingTarget, false);
    superTarget = destTransform;
  }

  /// <summary>
  /// Returns the first Location among the colliders within 1000 units on the given layer mask, in
  /// the order OverlapSphere returns them, which is not necessarily the nearest.
  /// </summary>
  protected Location getClosestLocation()
  {
    foreach (Collider collider in Physics.OverlapSphere(_transform.position, 1000f, 71368704))
    {
      Location location = collider.GetComponent<Location>();
      if (location != null)
        return location;
    }
    return null;
  }

  /// <summary>
  /// Sends the character on a sweep through a location's inside waypoints. It is skipped when a
  /// sweep is already running or the location has no inside waypoints. If the character is after
  /// the player and the player is inside, the sweep starts at the player's closest waypoint.
  /// returnFromLocation ends the sweep after 140 to 210 seconds.
  /// </summary>
  public void checkOutLocation(Location _location = null)
  {
    if (checkingOutLocation)
      return;
    stopRoutine("waitAfterReachingWaypoint", false);
    if (_location == null)
      _location = getClosestLocation();
    if (!(_location != null) || _location.waypointsInside.Count <= 0)
      return;
    locationCheckingOut = _location;
    _location.addCharacterCheckingOut(this);
    setWaypoints(_location.waypointsInside);
    checkingOutLocation = true;
    setBehaviour(Character.Behaviour.walking, false);
    Waypoint _waypoint = null;
    if (superTarget != null && superTarget == Core.Player.transform && Core.Player.isInside)
      _waypoint = Core.Player.closestWaypoint();
    gotoNextWaypoint(_waypoint, Character.Behaviour.walking);
    startRoutine(returnFromLocation, 140f, 210f, false);
  }

  /// <summary>
  /// Damages the player by proximity: fraction = (range / 2 - distance) / range. With range 400, a
  /// player 100 units away takes 0.25 of aroundMeDamage, and one 200 or more units away takes none.
  /// The noise tint is clamp(range / 4 / distance, 0.2, 0.6), which is 0.6 at those 100 units.
  /// </summary>
  private void waitToDamageAroundMe()
  {
    foreach (Collider collider in Physics.OverlapSphere(_transform.position, aroundMeDamageRange, 2048))
    {
      CharBase charBase = collider.GetComponent<CharBase>();
      if (charBase != null && charBase.transform == Core.Player._transform)
      {
        float distance = Core.trueDistance(charBase.transform.position, _transform.position);
        float damageFraction = (aroundMeDamageRange / 2f - distance) / aroundMeDamageRange;
        if (damageFraction > 0.0)
          charBase.getHit(aroundMeDamage * damageFraction, _transform, false, false, false, false, false);
        Core.CamMain.shake(0.3f, aroundMeDamage * damageFraction);
        Core.UI.tweenNoise(Mathf.Clamp(aroundMeDamageRange / 4f / distance, 0.2f, 0.6f));
      }
    }
  }

  /// <summary>
  /// Teleports only when it has a target, the player cannot see it, and the player is more than 200
  /// units away. It lands 500 units along the target's facing, with up to 100 units of random x and
  /// z offset.
  /// </summary>
  private void waitToTeleport()
  {
    if (!(target != null) || Core.Player.isInSight(_transform) || Core.trueDistance(Core.Player._transform.position, _transform.position) <= 200.0)
      return;
    teleportWithEffect(target.position + target.up * 500f + new Vector3(Random.Range(-100, 100), 0f, Random.Range(-100, 100)), "ForestSpirit_fastSpawnEff", 4f);
  }

  private void waitToWantToDespawn()
  {
    wantToDespawn = true;
  }

  /// <summary>
  /// Keeps only non-null waypoints with an empty type string, so typed waypoints never enter a
  /// route. waypoints and availableWaypoints get separate copies, so removing visited entries
  /// leaves the full route intact.
  /// </summary>
  public void setWaypoints(List<Waypoint> _waypoints)
  {
    List<Waypoint> waypointList = new List<Waypoint>();
    for (int index = 0; index < _waypoints.Count; ++index)
    {
      if (_waypoints[index] != null && string.IsNullOrEmpty(_waypoints[index].type))
        waypointList.Add(_waypoints[index]);
    }
    waypoints = new List<Waypoint>(waypointList);
    availableWaypoints = new List<Waypoint>(waypointList);
  }

  private void resetAvailableWaypoints()
  {
    availableWaypoints = new List<Waypoint>(waypoints);
  }

  /// <summary>
  /// Ends a location sweep and switches back to the location's outside waypoints. While the
  /// character is still chasing, it tries again after 70 to 130 seconds.
  /// </summary>
  private void returnFromLocation()
  {
    if (!checkingOutLocation)
      return;
    if (behaviour != Character.Behaviour.chasingTarget)
    {
      checkingOutLocation = false;
      setBehaviour(Character.Behaviour.walking, false);
      if (locationCheckingOut != null)
      {
        setWaypoints(locationCheckingOut.waypoints);
        removeCheckingOutFromLocation();
      }
      gotoNextWaypoint(null, Character.Behaviour.walking);
    }
    else
      startRoutine(returnFromLocation, 70f, 130f, false);
  }

  /// <summary>
  /// Each check can overwrite the one before, so the order sets priority. Walking or chase speed
  /// comes first, walking speed when out of stamina, then zero for idle, defensive, listening or
  /// jumping, half speed on water, and zero again for hits, special anims, rooted attacks, turning
  /// or a pending window jump. For example, chaseSpeed 300 on water gives 150, or idleWalkSpeed / 2
  /// when stamina is exhausted.
  /// </summary>
  protected void getMoveSpeed()
  {
    if (behaviour == Character.Behaviour.walking)
      currentSpeed = idleWalkSpeed;
    if (behaviour == Character.Behaviour.chasingTarget || behaviour == Character.Behaviour.running || behaviour == Character.Behaviour.escaping)
      currentSpeed = chaseSpeed;
    // haveEnoughStamina also schedules the refill when stamina first drops below zero.
    if (!haveEnoughStamina())
      currentSpeed = idleWalkSpeed;
    if (behaviour == Character.Behaviour.idle || behaviour == Character.Behaviour.defensive || (jumping || behaviour == Character.Behaviour.listening))
      currentSpeed = 0f;
    if (groundType == GroundType.water)
      currentSpeed *= .5f;
    if (gettingHit || recoveringFromHit || playingAnim)
      currentSpeed = 0f;
    if (attacking && dontMoveWhenAttacking)
      currentSpeed = 0f;
    if (turningLeft || turningRight)
      currentSpeed = 0f;
    if (wantToJumpThroughWindow)
      currentSpeed = 0f;
    if (!AIpath)
      return;
    AIpath.speed = currentSpeed * speedModifier;
  }

  /// <summary>
  /// Refuses while already turning, while moving at 10 or more units per second, or while busy with
  /// an action. With start/end clips available, the start clip plays first.
  /// </summary>
  public void startTurningRight()
  {
    if (turningRight || GetComponent<Rigidbody>().velocity.magnitude >= 10f || isPerformingAction())
      return;
    turningRight = true;
    if (!hasRotateStartEndAnims)
      return;
    startingRightRotate = true;
  }

  public void startTurningLeft()
  {
    if (turningLeft || GetComponent<Rigidbody>().velocity.magnitude >= 10f || isPerformingAction())
      return;
    turningLeft = true;
    if (!hasRotateStartEndAnims)
      return;
    startingLeftRotate = true;
  }

  /// <summary>
  /// Only requests the end clips. The turning flags stay set until an end clip completes and
  /// OnAniFinish calls forceStopTurning. Both end flags are set, and only the side that is turning
  /// uses its own.
  /// </summary>
  public void stopTurning()
  {
    if (!(turningLeft || turningRight) || endingLeftRotate || endingRightRotate)
      return;
    endingLeftRotate = true;
    endingRightRotate = true;
  }

  /// <summary>
  /// Clears every turning flag at once and skips the end clips. It is called wherever a turn must
  /// not delay an action.
  /// </summary>
  private void forceStopTurning()
  {
    if (!(turningLeft || turningRight))
      return;
    turningLeft = false;
    turningRight = false;
    startingLeftRotate = false;
    startingRightRotate = false;
    endingRightRotate = false;
    endingLeftRotate = false;
  }

  /// <summary>
  /// Walks backwards so RemoveAt does not shift entries still to be checked. Unity's overloaded ==
  /// also catches destroyed waypoints.
  /// </summary>
  private void clearNullWaypoints()
  {
    for (int index = waypoints.Count - 1; index >= 0; --index)
    {
      if (waypoints[index] == null)
        waypoints.RemoveAt(index);
    }
    for (int index = availableWaypoints.Count - 1; index >= 0; --index)
    {
      if (availableWaypoints[index] == null)
        availableWaypoints.RemoveAt(index);
    }
  }

  /// <summary>
  /// Does nothing while inactive or a dummy, and animation preview stops once clips are picked.
  /// Running drains 10 stamina per second except while attacking or escaping, so 50 stamina lasts
  /// five seconds.
  /// </summary>
  public override void Update()
  {
    if (!(isActive && !dummy))
      return;
    base.Update();
    getMoveSpeed();
    processAnims();
    if (animationPreview)
      return;
    if (running && !attacking && behaviour != Character.Behaviour.escaping)
      stamina -= 10f * Time.deltaTime;
    // The character is pinned to y = 2 every frame. Height for fliers is shown through the
    // altitude-driven sprite scale and shadow offset below.
    _transform.position = new Vector3(_transform.position.x, 2f, _transform.position.z);
    if (shadow != null && !rotateShadow)
      shadow.eulerAngles = new Vector3(90f, 0f, 0f);
    if (shadowOffset != Vector3.zero)
      shadow.position = _transform.position + shadowOffset;
    if (!flier)
      return;
    // Flier scale = altitude / 10 + 2, so altitude 10 gives 3. Above altitude 11 the sprite loses
    // 0.5 alpha per second. The shadow moves 2 units out per unit of altitude and fades, reaching
    // zero alpha at altitude 7.5.
    float altitudeScale = altitude / 10f;
    sprite.scale = new Vector3(altitudeScale + 2f, altitudeScale + 2f, altitudeScale + 2f);
    if (altitude > 11.0)
      sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a - (.5f * Time.deltaTime));
    shadow.position = _transform.position + new Vector3(altitude * 2f, 5f, -altitude * 2f);
    shadow.GetComponent<tk2dBaseSprite>().color = new Color(1f, 1f, 1f, .5f - (altitude / 15f));
  }

  /// <summary>
  /// Picks a walk clip only once the rigidbody moves faster than 10 units per second, so a slow
  /// start keeps whatever clip was set before. While chasing it uses WalkAggressive if the library
  /// has it.
  /// </summary>
  private void assignWalkClip()
  {
    if (animator == null || GetComponent<Rigidbody>().velocity.magnitude <= 10.0)
      return;
    walking = true;
    stopTurning();
    if (behaviour == Character.Behaviour.chasingTarget)
    {
      if (animator.GetClipByName("WalkAggressive") != null)
        clipToPlay = "WalkAggressive";
      else
        clipToPlay = "Walk";
    }
    else
      clipToPlay = "Walk";
  }

  /// <summary>
  /// Same as assignWalkClip with a 20 unit per second threshold. While chasing it uses
  /// WalkAggressive when present, otherwise Run.
  /// </summary>
  private void assignRunClip()
  {
    if (animator == null || GetComponent<Rigidbody>().velocity.magnitude <= 20.0)
      return;
    running = true;
    if (behaviour == Character.Behaviour.chasingTarget)
    {
      if (animator.GetClipByName("WalkAggressive") != null)
        clipToPlay = "WalkAggressive";
      else
        clipToPlay = "Run";
    }
    else
      clipToPlay = "Run";
  }

  /// <summary>
  /// Picks the aggressive idle while chasing or recovering from an attack or hit, if such a clip
  /// exists. It only sets idleAni and plays nothing itself.
  /// </summary>
  private void assignIdleClip()
  {
    if (animator == null)
      return;
    if (behaviour == Character.Behaviour.chasingTarget || recoveringFromAttack || recoveringFromHit)
    {
      if (animator.GetClipByName("IdleAggressive") != null)
        idleAni = "IdleAggressive";
      else
        idleAni = "Idle";
    }
    else
      idleAni = "Idle";
  }

  /// <summary>
  /// Queues a lounge first. A character that only jumps against melee weapons stands still within
  /// 100 units of the target, and further out keeps walking or asks to walk. Every other character
  /// stands still in idle.
  /// </summary>
  private void doBeforeJumpAnims()
  {
    wantToLounge();
    if (onlyJumpWhenPlayerHasMeleeWeapon)
    {
      if (distanceToTarget < 100.0)
      {
        if (AIpath)
          AIpath.speed = 0f;
        clipToPlay = idleAni;
      }
      else if (walking)
      {
        if (AIpath)
          AIpath.speed = idleWalkSpeed;
        assignWalkClip();
      }
      else
      {
        wantToWalk = true;
        assignRunClip();
      }
    }
    else
    {
      clipToPlay = idleAni;
      if (!AIpath)
        return;
      AIpath.speed = 0f;
    }
  }

  /// <summary>
  /// Immobile characters keep their clip. With stamina, a running character shows the run clip, and
  /// a walking one asks to switch to running at the end of the current walk cycle (wantToRun,
  /// applied in OnAniFinish). Without stamina, running stops and the walk clip is forced.
  /// </summary>
  private void doRunAnims()
  {
    if (immobile)
      return;
    waitingToLounge = false;
    if (haveEnoughStamina())
    {
      if (running)
        assignRunClip();
      else
      {
        if (!walking)
          return;
        wantToRun = true;
        assignWalkClip();
      }
    }
    else
    {
      running = false;
      wantToWalk = true;
      assignWalkClip();
    }
  }

  /// <summary>
  /// Any negative stamina means exhausted. The first call after the drop schedules one refill after
  /// staminaRegenTime and parks stamina at -2000, below the -1000 test, so later calls during the
  /// same exhaustion do not schedule another.
  /// </summary>
  private bool haveEnoughStamina()
  {
    if (stamina >= 0f)
      return true;
    if (stamina > -1000f)
    {
      startRoutine(waitToRegainStamina, staminaRegenTime, false);
      stamina = -2000f;
    }
    return false;
  }

  private void waitToRegainStamina()
  {
    regainStamina();
  }

  /// <summary>
  /// Refills fully, and resumes running if the character is still chasing, escaping or running.
  /// </summary>
  private void regainStamina()
  {
    stamina = maxStamina;
    if (behaviour != Character.Behaviour.chasingTarget && behaviour != Character.Behaviour.escaping && behaviour != Character.Behaviour.running)
      return;
    running = true;
  }

  /// <summary>
  /// Builds this frame's clip in layers, with each later assignment overriding earlier ones.
  /// Behaviour clips come first, then the window wait, aiming, cut, jump, dodge, eggs, reload,
  /// beartrap, eating, take-off, hiding and sleep, then turning, and finally the hit clip above
  /// all. The chosen clip plays at the end. The method also runs the chase logic and the alert and
  /// hearing counters, so those stop whenever it is not called.
  /// </summary>
  protected void processAnims()
  {
    if (alive)
    {
      // Behaviour clips are skipped while an action owns the sprite: cut, hit, jump, dodge, eating
      // or immobilised.
      if (!cuttingInHalf && !gettingHit && (!jumping && !dodging) && (!eating && !immobilised))
      {
        if (behaviour == Character.Behaviour.idle)
          ClipToPlay = idleAni;
        if (behaviour == Character.Behaviour.walking && !immobile)
        {
          assignWalkClip();
          if (flier)
            ClipToPlay = "Fly2";
        }
        if (behaviour == Character.Behaviour.running || behaviour == Character.Behaviour.escaping)
        {
          if (!immobile)
          {
            doRunAnims();
            if (flier)
              ClipToPlay = "Fly1";
            // Without AIPath, a running character moves itself forward by currentSpeed times 15
            // per second.
            if (!AIpath)
              _transform.position += _transform.up * currentSpeed * Time.deltaTime * 15f;
          }
        }
        if (behaviour == Character.Behaviour.listening)
          ClipToPlay = idleAni;
        if (behaviour == Character.Behaviour.defensive)
        {
          // Characters that need to aim go through the Aim clips. Otherwise they use the
          // DefensiveStart, DefensiveLoop and DefensiveEnd sequence, or a single Defensive clip.
          if (needsToAim)
            aiming = true;
          else if (usesDefensiveStart)
          {
            if (defensive)
              ClipToPlay = "DefensiveLoop";
            if (startingDefensive)
              ClipToPlay = "DefensiveStart";
            if (endingDefensive)
              ClipToPlay = "DefensiveEnd";
          }
          else
            ClipToPlay = "Defensive";
          if (target != null && AIpath)
            AIpath.setTarget(target);
        }
        if (behaviour == Character.Behaviour.chasingTarget)
        {
          atWaypoint = false;
          if (AIpath)
          {
            // Normal chasers head for the last place they saw the target. Relentless ones, and
            // every chaser for two seconds after losing sight, follow the live target transform.
            if (!relentlessPursuit && !tempRelentlessPursuit)
              AIpath.setTarget(lastKnownTargetPosition);
            else if (target != null)
              AIpath.setTarget(target);
          }
          doRunAnims();
          if (gettingHit || recoveringFromHit)
          {
            if (AIpath)
              AIpath.speed = 0f;
          }
          if (!dontRecoverFromAttack && recoveringFromAttack && AIpath)
            AIpath.speed = 0f;
          // A skirmisher closer than skirmishDistance backs off with a force of idleWalkSpeed
          // times 30 toward its rear and stops pathing.
          if (skirmisher && distanceToTarget < skirmishDistance)
          {
            assignWalkClip();
            GetComponent<Rigidbody>().AddForce(-_transform.up * idleWalkSpeed * 30f);
            if (AIpath)
              AIpath.speed = 0f;
          }
          // lastKnownTargetPosition follows the target only while it is visible. Losing sight
          // starts the lost-enemy timer once; lostSightOfEnemy keeps it from restarting every
          // frame.
          if (canSeeEnemyFar)
          {
            if (target != null)
              lastKnownTargetPosition = target.transform.position;
          }
          else if (!lostSightOfEnemy)
            waitAfterLosingSightOfEnemy();
          // A new attack is chosen only between attacks and when canAttackTarget passes, and an
          // empty magazine triggers a reload instead. Resume undoes a pause left by the Aim clip.
          if (!attacking && !recoveringFromAttack && (!recoveringFromHit && canAttackTarget()))
          {
            if (usesAmmo && currentAmmo <= 0)
              reload();
            else
              chooseAttack();
            if (animator != null)
              animator.Resume();
          }
          if (attacking)
          {
            if (specialAttacking)
              ClipToPlay = "Attack2";
            else
              ClipToPlay = attackAni;
          }
          else if (recoveringFromAttack || recoveringFromHit)
          {
            // A recovering aimer holds the last frame of Aim through frameToContinueFrom, which is
            // reset after this frame's play.
            if (recoveringFromAttack && needsToAim)
            {
              if (animator != null)
                frameToContinueFrom = animator.CurrentClip.frames.Length - 1;
              ClipToPlay = "Aim";
            }
            else
            {
              if (!flier && distanceToTarget < 50.0 && AIpath)
                AIpath.speed = 0f;
              ClipToPlay = idleAni;
              if (AIpath)
                AIpath.speed = 0f;
            }
          }
        }
      }
      // Out of combat, a near sighting escalates at once. A far sighting (for banshees, only while
      // the player sees them) builds enemyInSightCounter until it exceeds
      // enemyInSightCounterTarget.
      if (behaviour != Character.Behaviour.chasingTarget && behaviour != Character.Behaviour.escaping)
      {
        if (canSeeEnemyNear)
          onSeeEnemyNear();
        else if (canSeeEnemyFar && (!banshee || inSightOfPlayer.inSightOfPlayer))
        {
          lostSightOfEnemy = false;
          // Scales how fast the counter builds. With target 3 and fade 1, the counter gains 2 - 1
          // = 1 per second and escalates after about 3 seconds. At rate 0.65 it gains 0.3 per
          // second and takes about 10 seconds.
          float alertRate = 1f;
          // A defensive character reacts first, unless it is very hungry and busy with a lure. A
          // player with FriendOfTheForest gets a slower standoff, and EnemyOfTheForest triggers a
          // chase. By day, or for defensiveAtNight characters, it goes defensive. At night it
          // walks toward the target's position if it is on a waypoint route.
          if (aggressiveness == Aggressiveness.defensive && (!veryHungry || !headingForLure && !eating))
          {
            if (target == Core.Player._transform && faction == Faction.animalAggressive && Core.Player.skills.FriendOfTheForest)
            {
              setBehaviour(Character.Behaviour.defensive, false);
              alertRate = .65f;
            }
            else if (target == Core.Player._transform && faction == Faction.animalAggressive && Core.Player.skills.EnemyOfTheForest)
              setBehaviour(Character.Behaviour.chasingTarget, false);
            else if (Core.isDay() || defensiveAtNight)
            {
              setBehaviour(Character.Behaviour.defensive, false);
            }
            else
            {
              if (target != null && currentWaypoint != null)
              {
                lastKnownTargetPosition = target.position;
                if (AIpath)
                  AIpath.setTarget(lastKnownTargetPosition);
                setBehaviour(Character.Behaviour.walking, false);
                if (sounds != null)
                  sounds.playSingleInstance(sounds.curious);
                currentWaypoint = null;
              }
            }
          }
          // Growth stops at the threshold plus 2, which limits how long the fade-out takes after
          // the enemy leaves.
          if (enemyInSightCounter < enemyInSightCounterTarget + 2.0)
            enemyInSightCounter += 2f * Time.deltaTime * alertRate;
          if (enemyInSightCounter > enemyInSightCounterTarget)
          {
            // Characters in any defensive phase escalate from the DefensiveLoop completion in
            // OnAniFinish instead.
            if (!endingDefensive && !startingDefensive && !defensive)
              onSeeEnemyNear();
          }
        }
      }
      // While waiting to line up with a window, the locomotion flags are frozen and the idle clip
      // shows.
      if (wantToJumpThroughWindow)
      {
        clipToPlay = idleAni;
        wantToWalk = false;
        walking = false;
        wantToRun = false;
        running = false;
      }
      // Aim or AimReturn shows whenever the character is aiming between attacks. AimReturn ends
      // the aiming in OnAniFinish.
      if (aiming && !attacking)
      {
        if (aimingReturn)
          clipToPlay = "AimReturn";
        else
          clipToPlay = "Aim";
      }
      if (cuttingInHalf)
        clipToPlay = "Cut_half";
      if (jumping)
        clipToPlay = "Jump";
      if (dodging)
      {
        clipToPlay = "Dodge";
        if (AIpath)
          AIpath.speed = 0f;
      }
      if (layingEggs)
      {
        clipToPlay = "LayEggs";
        if (AIpath)
          AIpath.speed = 0f;
      }
      if (immobilised && AIpath)
        AIpath.speed = 0f;
      if (reloading)
        clipToPlay = "Reload";
      // Beartrap phases play in order: start, loop until endingInBearTrap is set, then stop.
      if (inBearTrap)
      {
        if (startingInBearTrap)
          clipToPlay = "BeartrapStart";
        else if (endingInBearTrap)
          clipToPlay = "BeartrapStop";
        else
          clipToPlay = "BeartrapLoop";
      }
      if (eating)
      {
        if (startingEating)
          clipToPlay = "Eat_Start";
        else if (endingEating)
          clipToPlay = "Eat_Return";
        else
        {
          // Each frame of the eating loop takes one health point from the Lure.
          clipToPlay = "Eat_Loop";
          if (objectBeingEaten != null)
            objectBeingEaten.GetComponent<Lure>().removeHealth(1);
        }
        if (AIpath)
          AIpath.speed = 0f;
      }
      if (startingFlight)
      {
        // Take-off raises altitude by 10 per second until the FlyStart clip ends.
        altitude += 10f * Time.deltaTime;
        clipToPlay = "FlyStart";
      }
      if (hiding)
        clipToPlay = "Hide";
      // Sleep clips override the layers above. wakeup only sets wakingUp, so Wakeup plays until it
      // completes.
      if (sleeping)
      {
        if (wakingUp)
          clipToPlay = "Wakeup";
        else
          clipToPlay = "Sleeping";
      }
      // The counters fall back toward zero whenever stimuli stop. Hearing fades slower while
      // listening (0.05 per second) than otherwise (0.12), so a counter of 1 lasts 20 seconds of
      // listening.
      if (enemyInSightCounter > 0f)
        enemyInSightCounter -= enemyInSightCounterFade * Time.deltaTime;
      if (hearingCounter > 0f)
      {
        if (behaviour == Character.Behaviour.listening)
          hearingCounter -= .05f * Time.deltaTime;
        else
          hearingCounter -= .12f * Time.deltaTime;
      }
    }
    else
    {
      // A dead character keeps asking for its death clip, or the beartrap or cut clip, every frame
      // until OnAniFinish removes the animator.
      clipToPlay = deathAnim;
      if (beartrapDying)
        clipToPlay = "BeartrapDeath";
      if (cuttingInHalf)
        clipToPlay = "Cut_half";
    }
    // Turning clips override everything above except the hit clip, unless the character is lining
    // up for a window jump.
    if (!wantToJumpThroughWindow)
    {
      if (turningLeft)
      {
        if (hasRotateStartEndAnims)
        {
          if (startingLeftRotate)
            clipToPlay = rotateLeftAniStart;
          else if (endingLeftRotate)
            clipToPlay = rotateLeftAniEnd;
          else
            clipToPlay = rotateLeftAniLoop;
        }
        else
          clipToPlay = rotateLeftAni;
      }
      if (turningRight)
      {
        if (hasRotateStartEndAnims)
        {
          if (startingRightRotate)
            clipToPlay = rotateRightAniStart;
          else if (endingRightRotate)
            clipToPlay = rotateRightAniEnd;
          else
            clipToPlay = rotateRightAniLoop;
        }
        else
          clipToPlay = rotateRightAni;
      }
    }
    if (clipToPlay == "IdleAggressive")
    {
      if (turningLeft)
        clipToPlay = "IdleAggressive";
      if (turningRight)
        clipToPlay = "IdleAggressive";
    }
    if (gettingHit && !immobilised)
      clipToPlay = "Hit1";
    if (animator != null)
    {
      if (animationPreview)
        clipToPlay = animator.CurrentClip.name;
      if (!string.IsNullOrEmpty(clipToPlay))
      {
        if (frameToContinueFrom != 0)
          animator.PlayFromFrame(clipToPlay, frameToContinueFrom);
        else
          animator.Play(clipToPlay);
      }
    }
    // frameToContinueFrom lasts one frame only and must be set again to take effect on the next.
    frameToContinueFrom = 0;
  }

  /// <summary>
  /// Interrupts the activity queue first. A very hungry character heading for or eating a lure
  /// ignores the enemy, and a banshee calls initiateBansheeAttack. Attack-on-sight and defensive
  /// characters chase unless escaping. Stalkers attack only when not already escaping or chasing.
  /// Neutral ones do nothing. Fleeing types run away (fliers only when not airborne), and
  /// fleeAndDespawn also flags the character for removal.
  /// </summary>
  protected virtual void onSeeEnemyNear()
  {
    if (!(target != null))
      return;
    interruptCurrentActivity();
    if (veryHungry && (headingForLure || eating))
      return;
    if (banshee)
    {
      initiateBansheeAttack();
    }
    else
    {
      if (aggressiveness == Aggressiveness.attackOnSight || aggressiveness == Aggressiveness.defensive)
      {
        if (behaviour != Character.Behaviour.escaping)
        {
          if (target == Core.Player._transform && faction == Faction.animalAggressive && Core.Player.skills.FriendOfTheForest)
          {
            eating = false;
            setBehaviour(Character.Behaviour.chasingTarget, false);
          }
          else
          {
            eating = false;
            setBehaviour(Character.Behaviour.chasingTarget, false);
          }
        }
      }
      else if (aggressiveness == Aggressiveness.stalker)
      {
        if (behaviour != Character.Behaviour.escaping && behaviour != Character.Behaviour.chasingTarget)
          attackCharacter(target);
      }
      else
      {
        if (aggressiveness == Aggressiveness.neutral)
          return;
        if (aggressiveness == Aggressiveness.flee || aggressiveness == Aggressiveness.fleeAndDespawn)
        {
          if (flier)
          {
            if (!flying)
              runAway(target.position);
          }
          else
            runAway(target.position);
          if (!(aggressiveness == Aggressiveness.fleeAndDespawn))
            return;
          wantToDespawn = true;
        }
      }
    }
  }

  /// <summary>
  /// Called from animationCompleted. The finished clip's name selects which flags to clear.
  /// gettingHit, jumping and dontRotate are cleared whatever the clip was.
  /// </summary>
  protected void OnAniFinish()
  {
    gettingHit = false;
    jumping = false;
    dontRotate = false;
    string name = animator.CurrentClip.name;
    // A dying character that was cut in half loses its animator when the clip ends. One that
    // survives the cut returns to idle and attacks the player.
    if (name == "Cut_half")
    {
      if (dying)
        destroyComponents2();
      else
      {
        cuttingInHalf = false;
        clipToPlay = "Idle";
        attackPlayer();
      }
    }
    else if (name == "Aim")
    {
      // The Aim clip is held on its last frame by pausing, unless a reload or an attack needs the
      // animator to keep running.
      aimFinished = true;
      if (reloading || attacking)
        return;
      animator.Pause();
    }
    else if (name == "Hide")
      gameObject.SetActive(false);
    else if (name == "Reload")
    {
      currentAmmo = maxAmmo;
      reloading = false;
    }
    else if (name == "AimReturn")
    {
      aiming = false;
      aimingReturn = false;
    }
    else if (name == "Eat_Start")
    {
      startingEating = false;
    }
    else if (name == "Eat_Return")
    {
      endingEating = false;
      eating = false;
      headingForLure = false;
      returnToCurrentWaypoint();
    }
    else if (name == "DefensiveStart")
    {
      startingDefensive = false;
    }
    else if (name == "DefensiveEnd")
    {
      endDefensive();
    }
    else if (name == "FlyStart")
    {
      startingFlight = false;
    }
    else if (name == "DefensiveLoop")
    {
      // Each pass replays at a random 18 to 29 fps. It then escalates if the counter is past its
      // threshold, or starts returning once the enemy is no longer seen far away.
      animator.CurrentClip.fps = Random.Range(18, 30);
      if (defensive)
      {
        if (enemyInSightCounter > enemyInSightCounterTarget)
        {
          endingDefensive = true;
          onSeeEnemyNear();
        }
        if (!canSeeEnemyFar)
          returnFromDefensive();
      }
    }
    else if (name == "Dodge")
    {
      dodging = false;
      attacking = false;
      specialAttacking = false;
    }
    else if (name == "Jump")
    {
      jumping = false;
      switchJumpableObjectsCollision(false);
      walking = true;
    }
    else if (name == "Attack1" || name == "Attack2" || name == "Attack3")
    {
      attacking = false;
      specialAttacking = false;
      waitingToLounge = false;
      lounging = false;
      if (aiming && needsToAim)
        animator.Pause();
      assignIdleClip();
      // Hit-and-run attackers flee after each attack. Others re-aim at the target or superTarget
      // if either is still in sight.
      if (attackType == AttackType.hitAndRun && target != null)
        runAway(target.position);
      else
        checkIfAttackedTargetNearby();
    }
    else if (name == "Death1" || name == "Death2" || (name == "Death3" || name == "BeartrapDeath"))
    {
      // Strips the gameplay components, then the animator, then reshapes the collider for the
      // corpse. setDeathCollider reads animator.CurrentClip, which still works here because
      // Destroy takes effect at the end of the frame.
      if (sounds != null)
        sounds.destroySounds();
      destroyComponents();
      destroyComponents2();
      setDeathCollider();
    }
    else if (name == "Hit1" || name == "Hit2")
    {
      gettingHit = false;
      clipToPlay = idleAni;
    }
    else if (name == "BeartrapStart")
    {
      startingInBearTrap = false;
    }
    else if (name == "BeartrapStop")
    {
      endingInBearTrap = false;
      inBearTrap = false;
    }
    else if (name == "Idle1" || name == "Idle2" || name == "Idle3")
    {
      playingAnim = false;
      assignIdleClip();
    }
    else if (name == "Run" || name == "Walk" || name == "WalkAggressive")
    {
      // A walk/run switch requested mid-cycle takes effect only here, at the end of a cycle. A
      // pending run request wins over a walk request set at the same time.
      if (wantToRun)
      {
        running = true;
        walking = false;
        wantToRun = false;
        wantToWalk = false;
      }
      if (!wantToWalk)
        return;
      running = false;
      walking = true;
      wantToRun = false;
      wantToWalk = false;
    }
    else if (name == rotateLeftAniStart || name == rotateRightAniStart)
    {
      startingLeftRotate = false;
      startingRightRotate = false;
    }
    else if (name == rotateLeftAniEnd || name == rotateRightAniEnd)
      forceStopTurning();
    else
    {
      // Unfreezes the rigidbody, ends sleep and goes straight for the player.
      if (!(name == "Wakeup"))
        return;
      if (GetComponent<Rigidbody>() != null)
        GetComponent<Rigidbody>().constraints = normalConstraints;
      wakingUp = false;
      sleeping = false;
      clipToPlay = idleAni;
      attackPlayer();
    }
  }

  /// <summary>
  /// Returns to idle. A banshee the player no longer sees also drops its agitated effects.
  /// </summary>
  public void endDefensive()
  {
    endingDefensive = false;
    defensive = false;
    setBehaviour(Character.Behaviour.idle, false);
    if (!banshee || Core.Player.isInSight(_transform))
      return;
    onBansheeOutOfSightOfPlayer();
  }

  /// <summary>
  /// Points pathing at the target or superTarget if either is currently in charactersInSight. Both
  /// checks run for every entry, so whichever matches last in the list sets the path.
  /// </summary>
  public void checkIfAttackedTargetNearby()
  {
    if (!(target != null))
      return;
    for (int index = 0; index < charactersInSight.Count; ++index)
    {
      if (charactersInSight[index] != null)
      {
        if (charactersInSight[index].transform == target)
        {
          lastKnownTargetPosition = target.position;
          if (AIpath != null)
            AIpath.setTarget(target);
        }
        if (superTarget != null && charactersInSight[index].transform == superTarget && charactersInSight[index].transform == superTarget)
        {
          lastKnownTargetPosition = superTarget.position;
          if (AIpath != null)
            AIpath.setTarget(superTarget);
        }
      }
    }
  }

  public void checkIfPotentiatTargetInArea()
  {
  }

  /// <summary>
  /// Runs queuedAction by name after 0.2 seconds. An empty string skips it.
  /// </summary>
  private void onFinishedPlayingAnim()
  {
    if (!(queuedAction != string.Empty))
      return;
    Invoke(queuedAction, 0.2f);
  }

  /// <summary>
  /// Doors and windows count as static targets. canAttackTarget skips its line-of-sight check for
  /// them, and melee recovery uses a fixed base of 3 seconds.
  /// </summary>
  private bool isTargetStatic()
  {
    if (target != null)
    {
      Door door = Door.getDoorScript(target);
      Window window = target.GetComponent<Window>();
      if (door != null || window != null)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Fades every attached shadow sprite over 2 seconds, either to zero alpha or back to the colour
  /// stored in Start. The fade runs only when this character's own sprite exists.
  /// </summary>
  private void tweenShadows(bool hide)
  {
    for (int index = 0; index < attachedShadowsData.Count; ++index)
    {
      if (attachedShadowsData[index] != null && attachedShadowsData[index].transform != null)
      {
        tk2dBaseSprite _sprite = attachedShadowsData[index].transform.GetComponent<tk2dBaseSprite>();
        Color shadowColor = attachedShadowsData[index].color;
        if (sprite != null)
        {
          Color endValue;
          if (hide)
            endValue = new Color(shadowColor.r, shadowColor.g, shadowColor.b, 0f);
          else
            endValue = shadowColor;
          DOTween.To(() => _sprite.color, x => _sprite.color = x, endValue, 2f);
        }
      }
    }
  }

  protected void animationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
  {
    OnAniFinish();
  }

  /// <summary>
  /// Handles the frame's own event data first, then passes each extra trigger on that frame through
  /// the same dispatcher. The null checks drop events that arrive after the component is destroyed.
  /// </summary>
  protected void animationTriggerListener(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frameNum)
  {
    if (transform == null || this == null)
      return;
    string eventInfo = clip.GetFrame(frameNum).eventInfo;
    int eventInt = clip.GetFrame(frameNum).eventInt;
    float eventFloat = clip.GetFrame(frameNum).eventFloat;
    checkFrameTrigger(eventInfo, eventInt, eventFloat);
    for (int index = 0; index < clip.GetFrame(frameNum).triggers.Count; ++index)
      checkFrameTrigger(clip.GetFrame(frameNum).triggers[index].eventInfo, clip.GetFrame(frameNum).triggers[index].eventInt, clip.GetFrame(frameNum).triggers[index].eventFloat);
  }

  /// <summary>
  /// eventInt 999 plays a sound with play and 998 with playSingleInstance. The five known keys map
  /// to CharacterSounds fields, and any other text is passed on as a sound name. With any other
  /// eventInt, eventInfo is a command that uses eventInt and eventFloat as its arguments.
  /// </summary>
  private void checkFrameTrigger(string eventInfo, int eventInt, float eventFloat)
  {
    if (eventInt == 999)
    {
      if (eventInfo == "Attack1Sound")
        sounds.play(sounds.attack1);
      else if (eventInfo == "Attack2Sound")
        sounds.play(sounds.attack2);
      else if (eventInfo == "DeathSound")
        sounds.play(sounds.death);
      else if (eventInfo == "GrowlSound")
        sounds.play(sounds.growl);
      else if (eventInfo == "IdleSound")
        sounds.play(sounds.idle);
      else
        sounds.play(eventInfo);
    }
    else if (eventInt == 998)
    {
      if (eventInfo == "Attack1Sound")
        sounds.playSingleInstance(sounds.attack1);
      else if (eventInfo == "Attack2Sound")
        sounds.playSingleInstance(sounds.attack2);
      else if (eventInfo == "DeathSound")
        sounds.playSingleInstance(sounds.death);
      else if (eventInfo == "GrowlSound")
        sounds.playSingleInstance(sounds.growl);
      else if (eventInfo == "IdleSound")
        sounds.playSingleInstance(sounds.idle);
      else
        sounds.playSingleInstance(eventInfo);
    }
    else
    {
      if (string.IsNullOrEmpty(eventInfo))
        return;
      // eventInt 0 hides the shadows, and any other value restores them.
      if (eventInfo == "TweenShadows")
      {
        if (eventInt == 0)
          tweenShadows(true);
        else
          tweenShadows(false);
      }
      if (eventInfo == "StopRotating")
        dontRotate = true;
      // Moves the character forward instantly by eventFloat units.
      if (eventInfo == "Teleport")
      {
        _transform.position += transform.up * eventFloat;
      }
      else
      {
        if (eventInfo == "MeleeAttack1" || eventInfo == "MeleeAttack2" || eventInfo == "MeleeAttack3")
        {
          // Banshees scream instead of hitting. Recovery follows every hit: a fixed 3 second base
          // against doors or windows, otherwise the attack's own recoverTime.
          if (banshee)
            bansheeScream();
          else
            melee(eventInfo);
          if (isTargetStatic())
            startRecoveringFromAttack(false, 3f);
          else
            startRecoveringFromAttack(true, 4f);
          if (attackType == AttackType.hitAndRun && target != null)
            runAway(target.position);
        }
        else if (eventInfo == "RangedAttack1")
          initiateRangedAttack();
        else if (eventInfo == "FootHitGround")
          sounds.playFootHitGround(1f);
        else if (eventInfo == "FootHitGroundRun")
          sounds.playFootHitGroundRun();
        else if (eventInfo == "Lounge")
          lounge(lastKnownTargetPosition);
        else if (eventInfo == "Push")
        {
          // eventInt is a yaw offset in degrees from the facing direction, so 90 pushes sideways.
          // Push replaces the velocity with eventFloat units per second, while PushRelative adds a
          // force of eventFloat times 1000.
          Vector3 pushDirection = Quaternion.Euler(0f, eventInt, 0f) * _transform.up;
          GetComponent<Rigidbody>().velocity = pushDirection * eventFloat;
        }
        else if (eventInfo == "PushRelative")
        {
          Vector3 pushDirection = Quaternion.Euler(0f, eventInt, 0f) * _transform.up;
          GetComponent<Rigidbody>().AddForce(pushDirection * eventFloat * 1000f);
        }
        else
        {
          if (!(eventInfo == "LandOnGround"))
            return;
          onLandOnGround();
        }
      }
    }
  }

  /// <summary>
  /// Only characters with a ranged attack fire. They then recover for currentAttack.recoverTime.
  /// </summary>
  private void initiateRangedAttack()
  {
    if (!hasRangedAttack)
      return;
    rangedAttack();
    startRecoveringFromAttack(true, 4f);
  }

  private void onLandOnGround()
  {
  }

  /// <summary>
  /// Only starts the Wakeup clip. sleeping stays true until that clip completes in OnAniFinish.
  /// </summary>
  public void wakeup()
  {
    wakingUp = true;
  }

  /// <summary>
  /// Pauses scripted activity, becomes a listener aimed at the sound's position, and keeps a single
  /// checkIfWantToStopListening loop running that polls every 5 to 7 seconds.
  /// </summary>
  public void stopAndListenTo(Vector3 _pos)
  {
    interruptCurrentActivity();
    if (behaviour != Character.Behaviour.listening)
    {
      if (sounds != null)
        sounds.playSingleInstance(sounds.curious);
      setBehaviour(Character.Behaviour.listening, false);
    }
    if (AIpath)
      AIpath.setTarget(_pos);
    if (isRoutineActive("checkIfWantToStopListening"))
      return;
    startRoutine(checkIfWantToStopListening, Random.Range(5f, 7f), false);
  }

  /// <summary>
  /// Leaves listening only once both the hearing and the sight counters have fallen to 0.02 or
  /// less. Otherwise it checks again later.
  /// </summary>
  private void checkIfWantToStopListening()
  {
    if (hearingCounter <= 0.02 && enemyInSightCounter <= 0.02)
      returnToCurrentWaypoint();
    else
      startRoutine(checkIfWantToStopListening, Random.Range(5f, 7f), false);
  }

  /// <summary>
  /// Starts the DefensiveEnd phase and returns to the route 2 to 4 seconds later. A repeat call
  /// while that wait is pending does nothing.
  /// </summary>
  public void returnFromDefensive()
  {
    if (isRoutineActive("waitToReturnFromDefensive"))
      return;
    endingDefensive = true;
    startRoutine(waitToReturnFromDefensive, Random.Range(2f, 4f), false);
  }

  private void waitToReturnFromDefensive()
  {
    returnToCurrentWaypoint();
  }

  /// <summary>
  /// Broadcasts a sound to every Character collider within range on the mask, and each one judges
  /// it in heardSound. The debug indicator is scaled by range / 256, so a 512 unit range draws at
  /// scale 2.
  /// </summary>
  public static void alertInArea(Vector3 _pos, float range, bool dangerousSound, float volume, bool gunshot = false)
  {
    foreach (Collider collider in Physics.OverlapSphere(_pos, range, 2048))
    {
      Character character = collider.gameObject.GetComponent<Character>();
      if (character != null)
        character.heardSound(_pos, range, dangerousSound, volume, gunshot);
    }
    if (!Core.Controller.showSoundAlertRadius)
      return;
    GameObject indicator = Core.AddPrefab("FX/enemyAlertIndicator", _pos, Quaternion.Euler(90f, 0f, 0f), null, false);
    float scale = range / 256f;
    indicator.GetComponent<tk2dSprite>().scale = new Vector3(scale, scale, scale);
  }

  /// <summary>
  /// Deaf or dead characters ignore sounds, gun-shy ones flee any gunshot, escaping ones ignore the
  /// rest, and chasers with an enemy in sight ignore them too. Otherwise loudness = (soundRange -
  /// distance) * volume / 200, divided by 1.8 when asleep and by 2 when a wall is in between. For
  /// example, range 500, distance 300 and volume 1 give 1.0, or 0.5 through a wall. With
  /// hearingQuality 0.5 that adds 0.25 to hearingCounter, which stays within 0 to 2.
  /// </summary>
  public void heardSound(Vector3 Position, float soundRange, bool dangerousSound, float volume, bool gunshot = false)
  {
    if (deaf || !alive)
      return;
    if (afraidOfGunshots && gunshot)
    {
      runAway(Position);
    }
    else
    {
      if (behaviour == Character.Behaviour.escaping)
        return;
      bool ignoreSound = false;
      if (behaviour == Character.Behaviour.chasingTarget && (enemyInSight || behaviour != Character.Behaviour.chasingTarget))
        ignoreSound = true;
      bool chasing = behaviour == Character.Behaviour.chasingTarget;
      if (ignoreSound)
        return;
      float distance = Core.trueDistance(_transform.position, Position);
      float loudness = (soundRange - distance) * volume / 200f;
      if (sleeping)
        loudness /= 1.8f;
      RaycastHit hitInfo;
      if (Physics.Raycast(_transform.position, Position - _transform.position, out hitInfo, distance, 32769))
        loudness /= 2f;
      // While the counter is near zero, the first sound heard by a hostile, non-chasing character
      // makes it stop and listen.
      if (!chasing && hearingCounter <= .01 && (aggressiveness == Aggressiveness.attackOnSight || aggressiveness == Aggressiveness.defensive))
        stopAndListenTo(Position);
      hearingCounter = Mathf.Clamp(hearingCounter + loudness * hearingQuality, 0f, 2f);
      // Ordinary sounds act only once hearingCounter reaches 1. Dangerous ones act at once.
      if (hearingCounter < 1.0 && !dangerousSound)
        return;
      if (sleeping)
      {
        wakeup();
      }
      else
      {
        // Hostile characters go to the sound. For a dangerous sound they run and growl after 0.5
        // to 1 second, otherwise they walk. Flee types run away from it.
        if (aggressiveness == Aggressiveness.attackOnSight || aggressiveness == Aggressiveness.defensive)
        {
          lastKnownTargetPosition = Position;
          if (AIpath)
            AIpath.setTarget(lastKnownTargetPosition);
          if (behaviour != Character.Behaviour.chasingTarget)
          {
            if (dangerousSound)
            {
              if (behaviour != Character.Behaviour.running)
                Invoke("playGrowl", Random.Range(.5f, 1f));
              setBehaviour(Character.Behaviour.running, false);
            }
            else
              setBehaviour(Character.Behaviour.walking, false);
          }
        }
        else if (aggressiveness == Aggressiveness.flee)
          runAway(Position);
      }
    }
  }

  private void playGrowl()
  {
    if (!(sounds != null))
      return;
    sounds.playGrowl();
  }

  /// <summary>
  /// Dodges only when able, when the enemy is within the field of view, and when a roll in 0..1
  /// falls below dodgeChance, so 0.3 dodges about 30 percent of the time. The dodge starts after a
  /// delay of 0.01 to 0.1 seconds.
  /// </summary>
  public void doIWantToDodge(Vector3 enemyPosition)
  {
    if (!canDodge || !isEnemyInSight(enemyPosition) || dodgeChance <= Random.Range(0f, 1f))
      return;
    startRoutine(dodge, .01f, .1f, false);
  }

  /// <summary>
  /// Skipped if, when the delay ends, the character is attacking, immobilised, already dodging or
  /// being hit.
  /// </summary>
  private void dodge()
  {
    if (attacking || immobilised || (dodging || gettingHit))
      return;
    dontRotate = true;
    gettingHit = false;
    attacking = false;
    specialAttacking = false;
    dodging = true;
  }

  /// <summary>
  /// Alerts nearby characters unless it is itself being alerted. Clears the combat flags and flees.
  /// Without a hiding place, the goal is 1600 units straight away from the threat at the current
  /// height, snapped to a walkable point: with self at x 100 and the threat at x 0, the goal is x
  /// 1700. randomRunAwayPosition replaces this with a clear random point. With a hiding place, it
  /// paths there instead.
  /// </summary>
  public void runAway(Vector3 fromPosition)
  {
    if (!isBeingAlerted)
      alertCharactersInArea(300f);
    recoveringFromHit = false;
    attacking = false;
    specialAttacking = false;
    dodging = false;
    defensive = false;
    lounging = false;
    if (AIpath != null)
      AIpath.target = null;
    if (sounds)
      sounds.playIdleLoop(sounds.idleLoop);
    setBehaviour(Character.Behaviour.escaping, false);
    if (hidingPlace == null)
    {
      Vector3 toThreat = fromPosition - _transform.position;
      Vector3 awayOffset = -toThreat.normalized * 1600f;
      Vector3 awayPoint = _transform.position + awayOffset;
      Vector3 position = new Vector3(awayPoint.x, _transform.position.y, awayPoint.z);
      Vector3 walkablePointAround = Core.getWalkablePointAround(position);
      if (randomRunAwayPosition)
        walkablePointAround = getClearRunAwayPath();
      // Without AIPath, the character only turns to face the away point, and processAnims moves it
      // forward while it escapes.
      if (AIpath)
      {
        AIpath.setTarget(walkablePointAround);
        AIpath.SearchPath();
      }
      else
        _transform.rotation = Quaternion.Euler(90f, Quaternion.LookRotation(position - _transform.position).eulerAngles.y, 0f);
      // Ground runners check again after 0.3 seconds whether the player is still close. Fliers
      // stop path searching so they keep the escape path already requested.
      if (!flier)
        startRoutine(checkIfBeingChased, .3f, false);
      else if (AIpath != null)
        AIpath.canSearch = false;
    }
    else
    {
      if (!(AIpath != null))
        return;
      AIpath.setTarget(hidingPlace.transform);
    }
  }

  private Vector3 getClearRunAwayPath(int tries = 20)
  {
    Vector3 position = _transform.position + Core.RandomOnUnitCircle3(Random.Range(runAwayMin, runAwayMax), 0.0f, false);
    Vector3 direction = position - _transform.position;
    // Random flee points are retried until the straight line to one is clear, at most 20 times;
    // walled in, the last one is taken. The distance is between runAwayMin and runAwayMax.
    return tries > 1 && Physics.Raycast(new Ray(_transform.position, direction), Core.trueDistance(_transform.position, position), 32769) ? getClearRunAwayPath(tries - 1) : position;
  }

  /// <summary>
  /// If the player is within 500 units while the character escapes, runAway runs again from the
  /// player's new position and schedules this check again. The flight therefore refreshes every 0.3
  /// seconds until the player falls behind.
  /// </summary>
  private void checkIfBeingChased()
  {
    if (behaviour != Character.Behaviour.escaping)
      return;
    foreach (Collider collider in Physics.OverlapSphere(_transform.position, 500f, 2048))
    {
      CharBase charBase = collider.GetComponent<CharBase>();
      if (charBase != null && charBase.transform == Core.Player._transform)
        runAway(Core.Player._transform.position);
    }
  }

  /// <summary>
  /// Handles only a walking approach, which walks to the target's current position.
  /// </summary>
  protected void checkOutLastKnownEnemyPosition(Transform target, Character.Behaviour targetBehaviour)
  {
    if (targetBehaviour != Character.Behaviour.walking)
      return;
    lastKnownTargetPosition = target.position;
    if (AIpath)
      AIpath.setTarget(lastKnownTargetPosition);
    setBehaviour(Character.Behaviour.walking, false);
  }

  /// <summary>
  /// Forest spirits and relentless pursuers never lose the enemy this way. Others follow the live
  /// target for 2 more seconds, then give up after 10 seconds by day, 15 at night, or 3 to 6 for a
  /// banshee at night. canSeeEnemy cancels the timer on a new sighting.
  /// </summary>
  protected void waitAfterLosingSightOfEnemy()
  {
    if (forestSpirit || relentlessPursuit)
      return;
    tempRelentlessPursuit = true;
    stopRoutine(resetTempRelentless, true);
    startRoutine(resetTempRelentless, 2f, false);
    lostSightOfEnemy = true;
    float length = 10f;
    if (!Core.isDay())
    {
      if (banshee)
        length = Random.Range(3f, 6f);
      else
        length = 15f;
    }
    stopRoutine(lostEnemy, true);
    startRoutine(lostEnemy, length, false);
  }

  private void resetTempRelentless()
  {
    tempRelentlessPursuit = false;
  }

  /// <summary>
  /// Door and window targets are not abandoned here. A mobile character inside a location, with no
  /// custom or inside route, sweeps the location. Otherwise it returns to its route and resumes a
  /// sweep or the activity queue.
  /// </summary>
  protected void lostEnemy()
  {
    if (!canSeeEnemyFar && !enemyInSight)
    {
      if (target != null)
      {
        Door door = Door.getDoorScript(target);
        Window window = target.GetComponent<Window>();
        if (door != null || window != null)
          return;
      }
      if (isInside && !usesCustomWaypoints && (!usesInsideWaypoints && !immobile))
      {
        checkOutLocation();
      }
      else
      {
        if (immobile)
          returnToCurrentWaypoint(true);
        else
          returnToCurrentWaypoint();
        if (checkingOutLocation)
          gotoNextWaypoint(null, Character.Behaviour.walking);
        else
          checkIfCompletedActivity(null);
      }
    }
    else
      lostSightOfEnemy = false;
  }

  /// <summary>
  /// Runs 3 to 8 seconds after a waypoint is reached, and only if the character is still idle. It
  /// chooses between a location sweep and the next waypoint by the same rule as lostEnemy.
  /// </summary>
  protected void waitAfterReachingWaypoint()
  {
    if (behaviour != Character.Behaviour.idle)
      return;
    if (!checkingOutLocation && isInside && (!usesCustomWaypoints && !usesInsideWaypoints && !immobile))
      checkOutLocation();
    else
      gotoNextWaypoint(null, Character.Behaviour.walking);
  }

  public void gotoRandomWaypoint()
  {
    if (availableWaypoints.Count <= 0)
      return;
    gotoNextWaypoint(availableWaypoints[Random.Range(0, availableWaypoints.Count)], Character.Behaviour.walking);
  }

  /// <summary>
  /// During a sweep, each waypoint the character leaves is removed from availableWaypoints, and
  /// emptying the list ends the sweep through returnFromLocation. A null argument picks one of the
  /// two nearest remaining waypoints. Without AIPath, only currentWaypoint and behaviour change.
  /// </summary>
  public void gotoNextWaypoint(Waypoint _waypoint, Character.Behaviour destBehaviour = Character.Behaviour.walking)
  {
    if (checkingOutLocation && currentWaypoint != null)
    {
      availableWaypoints.Remove(currentWaypoint);
      if (availableWaypoints.Count == 0)
      {
        returnFromLocation();
      }
    }
    setBehaviour(destBehaviour, false);
    if (_waypoint != null)
      currentWaypoint = _waypoint;
    else
      currentWaypoint = getOneOfNearestWaypoints();
    if (!(currentWaypoint != null) || !AIpath)
      return;
    AIpath.setTarget(currentWaypoint.transform);
  }

  public void goToObject(Transform _gotoTransform, Character.Behaviour destBehaviour = Character.Behaviour.walking)
  {
    setBehaviour(destBehaviour, false);
    if (!(_gotoTransform != null) || !AIpath)
      return;
    AIpath.setTarget(_gotoTransform);
  }

  /// <summary>
  /// Unlike goToObject, this paths to a snapshot of the transform's position, so later movement of
  /// the transform is not followed.
  /// </summary>
  public void goToPos(Transform _gotoTransform, Character.Behaviour destBehaviour = Character.Behaviour.walking)
  {
    setBehaviour(destBehaviour, false);
    if (!(_gotoTransform != null))
      return;
    lastKnownTargetPosition = _gotoTransform.position;
    if (!AIpath)
      return;
    AIpath.setTarget(lastKnownTargetPosition);
  }

  /// <summary>
  /// True if the player can see the character or is less than 1000 units away.
  /// </summary>
  public bool inSightOrCloseToPlayer()
  {
    return Core.Player.isInSight(transform) || Core.trueDistance(Core.Player._transform.position, transform.position) < 1000f;
  }

  /// <summary>
  /// Only a character that belongs to a location but has been unparented moves back. Unless forced,
  /// it waits while chasing or while the player could notice. It is re-parented, placed at the
  /// location position plus spawnPoint, and deactivated if the player has not entered that
  /// location.
  /// </summary>
  public void returnToBaseLocation(bool force = false)
  {
    if (!(baseLocation != null) || !force && (behaviour == Character.Behaviour.chasingTarget || inSightOrCloseToPlayer()) || !(_transform.parent == null))
      return;
    gameObject.transform.parent = baseCharacters;
    _transform.position = baseLocation.transform.position + spawnPoint;
    if (baseLocation.entered)
      return;
    gameObject.SetActive(false);
  }

  /// <summary>
  /// The activity queue takes priority. A chaser with a target only refills availableWaypoints
  /// unless forceReturn is set. Otherwise stamina refills. Then dontMove characters nudge within
  /// one unit and retry every 3 to 10 seconds, stalkers stop there, forest spirits are removed, and
  /// everyone else forgets the target and heads for a waypoint.
  /// </summary>
  public void returnToCurrentWaypoint(bool forceReturn = false)
  {
    if (activities.Count > 0)
    {
      runNextActivity();
    }
    else
    {
      if (behaviour == Character.Behaviour.chasingTarget && target != null && !forceReturn)
      {
        resetAvailableWaypoints();
      }
      else
      {
        regainStamina();
        if (dontMove)
        {
          if (AIpath)
            AIpath.setTarget(_transform.position + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)));
          startRoutine(() => returnToCurrentWaypoint(), 3f, 10f, false);
        }
        else
        {
          if (aggressiveness == Aggressiveness.stalker)
            return;
          if (forestSpirit)
            removeMe();
          returnToBaseLocation();
          enemyInSightCounter = 0f;
          target = null;
          lostSightOfEnemy = false;
          if (!immobile)
            setBehaviour(Character.Behaviour.walking, false);
          else
            setBehaviour(Character.Behaviour.idle, false);
          // After the target is forgotten, the nearest available waypoint is chosen, not the next
          // one in route order.
          currentWaypoint = getNearestWaypoint();
          if (currentWaypoint == null || !AIpath)
            return;
          AIpath.setTarget(currentWaypoint.transform);
        }
      }
    }
  }

  /// <summary>
  /// Moves instantly. While chasing, the character turns to face the target, and a forest spirit
  /// that wants to despawn is removed after the jump.
  /// </summary>
  public void teleport(Vector3 destPosition)
  {
    _transform.position = destPosition;
    if (behaviour != Character.Behaviour.chasingTarget)
      return;
    if (target != null)
    {
      Quaternion lookRotation = Quaternion.LookRotation(target.position - _transform.position);
      _transform.rotation = Quaternion.Euler(90f, lookRotation.eulerAngles.y, 0f);
    }
    if (!forestSpirit || !wantToDespawn)
      return;
    removeMe();
  }

  /// <summary>
  /// Spawns the effect at the destination, stops the particles and disables this component, which
  /// halts Update, for delay seconds until reappear runs.
  /// </summary>
  public void teleportWithEffect(Vector3 destPosition, string effectName, float delay)
  {
    Core.AddPooledPrefab("FX", effectName, destPosition, Quaternion.identity);
    teleport(destPosition);
    ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].Stop();
    enabled = false;
    Invoke("reappear", delay);
  }

  private void reappear()
  {
    ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].Play();
    enabled = true;
  }

  /// <summary>
  /// Moves the single generated waypoint to a random spot 100 to 1000 units from spawnPoint that is
  /// inside the world, outside any location and allowed for spawning. It gives up after 11 tries
  /// and returns null.
  /// </summary>
  private Waypoint noWaypointsGetRandomPositionAroundMe(int numTried = 0)
  {
    if (numTried > 10)
    {
      if (Core.displayTestMessages)
        Debug.LogError("Reached max number of waypoints tried", gameObject);
      return null;
    }
    Vector3 position = Core.randomPosAround(spawnPoint, 100f, 1000f, false);
    if (Core.withinWorldBounds(position) && !Core.withinLocation(position) && Core.canSpawnHere(position))
    {
      waypoints[0].transform.position = position;
      waypoints[0].size = 1f;
      return waypoints[0];
    }
    return noWaypointsGetRandomPositionAroundMe(numTried + 1);
  }

  /// <summary>
  /// With more than two available waypoints, it picks at random between the two nearest, excluding
  /// the current one. With exactly two, it returns the one that is not current, or the first if
  /// neither is. With one, it returns that one even if it is current. With none, it returns null.
  /// </summary>
  protected Waypoint getOneOfNearestWaypoints()
  {
    if (noWaypoints)
      return noWaypointsGetRandomPositionAroundMe();
    if (availableWaypoints.Count > 2)
    {
      List<Waypoint> waypointList = new List<Waypoint>(2);
      List<Waypoint> waypointsClone = new List<Waypoint>(availableWaypoints);
      waypointsClone.Remove(currentWaypoint);
      for (int pick = 0; pick < 2; ++pick)
      {
        float[] distances = new float[waypointsClone.Count];
        for (int index = 0; index < waypointsClone.Count; ++index)
        {
          if (waypointsClone[index] == null)
            distances[index] = 9999999f;
          else
            distances[index] = Vector3.Distance(_transform.position, waypointsClone[index].transform.position);
        }
        // The chosen entry is removed from the clone, so the second pass picks a different
        // waypoint.
        Waypoint waypoint = waypointsClone[Core.lowestFloatIndex(distances)].GetComponent<Waypoint>();
        waypointList.Add(waypoint);
        waypointsClone.Remove(waypoint);
      }
      // An even 50/50 choice between the two picks.
      return Random.Range(0f, 1f) > .5f ? waypointList[0] : waypointList[1];
    }
    if (availableWaypoints.Count == 2)
    {
      List<Waypoint> waypointsClone = new List<Waypoint>(availableWaypoints);
      waypointsClone.Remove(currentWaypoint);
      return waypointsClone[0];
    }
    return availableWaypoints.Count == 1 ? availableWaypoints[0] : null;
  }

  /// <summary>
  /// Null entries are scored 9999999 so a real waypoint is preferred. The final null check covers a
  /// list holding only null entries.
  /// </summary>
  protected Waypoint getNearestWaypoint()
  {
    if (noWaypoints)
      return noWaypointsGetRandomPositionAroundMe();
    if (availableWaypoints.Count <= 0)
      return null;
    float[] distances = new float[availableWaypoints.Count];
    for (int index = 0; index < availableWaypoints.Count; ++index)
    {
      if (availableWaypoints[index] == null)
        distances[index] = 9999999f;
      else
        distances[index] = Vector3.Distance(_transform.position, availableWaypoints[index].transform.position);
    }
    Waypoint waypoint = availableWaypoints[Core.lowestFloatIndex(distances)];
    return waypoint != null ? availableWaypoints[Core.lowestFloatIndex(distances)] : null;
  }

  /// <summary>
  /// Returns the first available waypoint other than the current one, in list order, with no random
  /// choice.
  /// </summary>
  protected Waypoint getRandomWaypoint()
  {
    for (int index = 0; index < availableWaypoints.Count; ++index)
    {
      if (availableWaypoints[index] != currentWaypoint)
        return availableWaypoints[index];
    }
    return null;
  }

  /// <summary>
  /// Fires only while the character is idle.
  /// </summary>
  private void waitToPlayIdleAnim()
  {
    if (behaviour != Character.Behaviour.idle)
      return;
    playRandomIdleAnim();
  }

  /// <summary>
  /// Sets idleAni to an existing Idle1 to Idle3 clip. It marks playingAnim through the field, not
  /// the property, so no queued action fires.
  /// </summary>
  private void playRandomIdleAnim()
  {
    if (animator == null)
      return;
    if (idleAnims > 0)
    {
      // Integer Random.Range excludes the max, so this picks 1..3, the idle clip numbers. Missing
      // clip numbers are re-rolled.
      int idleNumber = Random.Range(1, 4);
      if (animator.Library.GetClipByName("Idle" + idleNumber) != null)
      {
        idleAni = "Idle" + idleNumber;
        playingAnim = true;
      }
      else
        playRandomIdleAnim();
    }
  }

  /// <summary>
  /// Collects the usable attacks (enabled, off cooldown, distance strictly between min and max),
  /// picks one uniformly and starts it. For example, at distance 100 with attacks[0] at 120 to 300
  /// and attacks[1] at 0 to 150, only index 1 qualifies and Attack2 plays. If none qualify, nothing
  /// happens.
  /// </summary>
  private void chooseAttack()
  {
    if (animator == null || target == null || attacking)
      return;
    float distance = Core.trueDistance(_transform.position, target.position);
    List<int> usableAttacks = new List<int>();
    for (int index = 0; index < attacks.Count; ++index)
    {
      if (!attacks[index].disabled && Time.time - attacks[index].lastTimeAttacked >= attacks[index].attackInterval && (attacks[index].minAttackDistance < distance && attacks[index].maxAttackDistance > distance))
        usableAttacks.Add(index);
    }
    if (usableAttacks.Count <= 0)
      return;
    int chosen = usableAttacks[Random.Range(0, usableAttacks.Count)];
    currentAttack = attacks[chosen];
    attackAni = "Attack" + (chosen + 1);
    attacking = true;
    attacks[chosen].lastTimeAttacked = Time.time;
  }

  /// <summary>
  /// Only raises the distance and never lowers an inspector value.
  /// </summary>
  private void setWantToAttackDistance()
  {
    for (int index = 0; index < attacks.Count; ++index)
    {
      if (attacks[index].maxAttackDistance > wantToAttackDistance)
        wantToAttackDistance = attacks[index].maxAttackDistance;
    }
  }

  /// <summary>
  /// Rerolls until a matching clip exists. With no attack clips counted, it uses Attack1.
  /// </summary>
  private void playRandomAttackAnim()
  {
    if (animator == null)
      return;
    if (attackAnims > 0)
    {
      int attackNumber = Random.Range(1, attackAnims + 1);
      if (animator.Library.GetClipByName("Attack" + attackNumber) != null)
        attackAni = "Attack" + attackNumber;
      else
        playRandomAttackAnim();
    }
    else
      attackAni = "Attack1";
  }

  /// <summary>
  /// Schedules idle sounds only when a CharacterSounds exists and at least one of its two intervals
  /// is non-zero.
  /// </summary>
  private void prepareIdleSound()
  {
    if (sounds != null && sounds.idleSoundMinInterval == 0f && sounds.idleSoundMaxInterval == 0f || !(sounds != null))
      return;
    startRoutine(waitToPlayIdleSound, sounds.idleSoundMinInterval, sounds.idleSoundMaxInterval, true);
  }

  /// <summary>
  /// Idle sounds play only by day and while the character is awake.
  /// </summary>
  private void waitToPlayIdleSound()
  {
    if (sleeping || !Core.isDay() || !(sounds != null) || !(sounds.idle != null))
      return;
    sounds.play(sounds.idle);
  }

  /// <summary>
  /// Counts the Idle1 to Idle3 and Attack1 to Attack3 clips that exist, and picks the rotation clip
  /// style from what the library offers.
  /// </summary>
  private void getIdleAnims()
  {
    if (animator == null)
      return;
    int idleClipCount = 0;
    if (animator.Library.GetClipByName("Idle1") != null)
      ++idleClipCount;
    if (animator.Library.GetClipByName("Idle2") != null)
      ++idleClipCount;
    if (animator.Library.GetClipByName("Idle3") != null)
      ++idleClipCount;
    idleAnims = idleClipCount;
    int attackClipCount = 0;
    if (animator.Library.GetClipByName("Attack1") != null)
      ++attackClipCount;
    if (animator.Library.GetClipByName("Attack2") != null)
      ++attackClipCount;
    if (animator.Library.GetClipByName("Attack3") != null)
      ++attackClipCount;
    attackAnims = attackClipCount;
    if (animator.Library.GetClipByName("RotateLeft_Start") != null)
      hasRotateStartEndAnims = true;
    if (animator.Library.GetClipByName("RotateLeft") != null)
      rotateLeftAni = "RotateLeft";
    if (!(animator.Library.GetClipByName("RotateRight") != null))
      return;
    rotateRightAni = "RotateRight";
  }

  /// <summary>
  /// Picks one of the first N death clips at random, where N is how many of Death1 to Death3 exist.
  /// With none, Random.Range(1, 1) returns 1 and the name becomes Death1.
  /// </summary>
  private void getDeathAnims()
  {
    if (animator == null)
      return;
    int deathClipCount = 0;
    if (animator.Library.GetClipByName("Death1") != null)
      ++deathClipCount;
    if (animator.Library.GetClipByName("Death2") != null)
      ++deathClipCount;
    if (animator.Library.GetClipByName("Death3") != null)
      ++deathClipCount;
    deathAnim = "Death" + Random.Range(1, deathClipCount + 1);
  }

  /// <summary>
  /// Uses one round if ammo is tracked and spawns the current attack's sensor prefab from the pool
  /// 2 units up. It is aimed at the target with up to accuracy degrees of yaw either way, and
  /// collisions with the shooter are ignored. Bullets get damage, thrown items are launched at 1000
  /// units per second with their own spread and spin, and explosives and fast projectiles record
  /// the shooter.
  /// </summary>
  protected void rangedAttack()
  {
    if (target == null)
      return;
    if (usesAmmo)
      --currentAmmo;
    if (sounds != null)
      sounds.play(sounds.attack1);
    Quaternion to = Quaternion.LookRotation(target.position - _transform.position);
    Transform projectile = Core.AddPooledPrefab(currentAttack.sensor.name, _transform.position + new Vector3(0.0f, 2f, 0.0f), Quaternion.Euler(90f, to.eulerAngles.y + Random.Range(-accuracy, accuracy), 0.0f));
    Physics.IgnoreCollision(projectile.GetComponent<Collider>(), GetComponent<Collider>());
    Bullet bullet = projectile.GetComponent<Bullet>();
    if (bullet != null)
    {
      bullet.objectThatSpawnedMe = _transform;
      bullet.damage = currentAttack.damage;
    }
    ThrownItem thrownItem = projectile.GetComponent<ThrownItem>();
    if (thrownItem != null)
    {
      Vector3 throwDirection = Quaternion.Euler(0f, Random.Range(-accuracy, accuracy), 0.0f) * (target.position - _transform.position);
      thrownItem.GetComponent<Rigidbody>().velocity = throwDirection.normalized * 1000f;
      thrownItem.GetComponent<Rigidbody>().AddTorque(0f, 225000f, 0f);
      thrownItem.thrown = true;
      thrownItem.objectThatSpawnedMe = _transform;
      thrownItem.damage = currentAttack.damage;
    }
    Explodes explodes = projectile.GetComponent<Explodes>();
    if (explodes)
      explodes.objectThatSpawnedMe = _transform;
    FastProjectile fastProjectile = projectile.GetComponent<FastProjectile>();
    if (!(fastProjectile != null))
      return;
    fastProjectile.ignoreCollisionsWith = GetComponent<Collider>();
  }

  /// <summary>
  /// Only starts the Reload clip. OnAniFinish refills the magazine when it ends.
  /// </summary>
  protected void reload()
  {
    reloading = true;
  }

  /// <summary>
  /// Spawns the current attack's sensor from the Sensors pool 50 units in front, facing the same
  /// way, carrying this attack's damage and barricade damage. Attacks without a sensor spawn
  /// nothing.
  /// </summary>
  protected void melee(string _eventInfo)
  {
    if (!(currentAttack.sensor != null))
      return;
    MeleeSensor sensor = PoolManager.Pools["Sensors"].Spawn(PoolManager.Pools["Sensors"].prefabs[currentAttack.sensor.name], _transform.position + (_transform.up * 50f), Quaternion.Euler(90f, _transform.eulerAngles.y, 0f)).GetComponent<MeleeSensor>();
    sensor.attackerTransform = _transform;
    sensor.type = MeleeSensor.MeleeSensorType.character;
    sensor.damage = currentAttack.damage;
    sensor.barricadeDamage = currentAttack.barricadeDamage;
  }

  /// <summary>
  /// The base time is destTime, or the attack's recoverTime by default. The wait is given bounds of
  /// 0.8 times and 1 times that base, so recoverTime 2 gives 1.6 to 2 seconds.
  /// </summary>
  private void startRecoveringFromAttack(bool _default = true, float destTime = 4f)
  {
    recoveringFromAttack = true;
    assignIdleClip();
    float duration = destTime;
    if (_default)
      duration = currentAttack.recoverTime;
    startRoutine(waitToRecoverFromAttack, duration * .8f, duration, false);
  }

  private void waitToRecoverFromAttack()
  {
    recoveringFromAttack = false;
    if (!(animator == null))
      return;
    attacking = false;
    specialAttacking = false;
  }

  /// <summary>
  /// The wait bounds are 1.2 times and 0.8 times recoverFromHitLength, which is 1.56 and 1.04
  /// seconds for the default 1.3.
  /// </summary>
  private void recoverFromHit()
  {
    recoveringFromHit = true;
    assignIdleClip();
    startRoutine(waitToRecoverFromHit, recoverFromHitLength * 1.2f, recoverFromHitLength * 0.8f, false);
  }

  private void waitToRecoverFromHit()
  {
    recoveringFromHit = false;
  }

  public void removeCheckingOutFromLocation()
  {
    if (!(locationCheckingOut != null))
      return;
    locationCheckingOut.removeCharacterCheckingOut(this);
    locationCheckingOut = null;
  }

  /// <summary>
  /// Ignored when the character is already dead. Otherwise it fires the onDeath trigger before the
  /// cleanup in die2.
  /// </summary>
  public void die()
  {
    if (!alive)
      return;
    Core.sendTriggerInfo(gameObject, EventTrigger.Type.onDeath, false);
    die2();
  }

  /// <summary>
  /// Shared cleanup, also called directly by Start for characters loaded dead. Components are
  /// enabled first because enableComponents does nothing once alive is false. It then detaches from
  /// the player, the location and banshee sight events, and swaps an NPC's inventory for its death
  /// inventory after world generation. It also frees the night slot, fades the shadow, stops
  /// effects and coroutines, removes pathing and sets alive to false.
  /// </summary>
  public void die2()
  {
    if (!isActive)
      enableComponents(true);
    removeFromPlayerAttackers();
    removeCheckingOutFromLocation();
    if (inSightOfPlayer != null)
    {
      if (inSightOfPlayer.onOutOfSightOfPlayer != null)
        inSightOfPlayer.onOutOfSightOfPlayer();
      Destroy(inSightOfPlayer);
    }
    NPC npc = GetComponent<NPC>();
    if (npc != null && Core.worldGenFinished() && (!Core.loadingGame && npc.deathInventory != null))
    {
      Destroy(GetComponent<Inventory>());
      ObjectCopier.AddComponent<Inventory>(gameObject, npc.deathInventory);
    }
    if (nocturnal)
      Core.CharacterSpawner.removeFromNightChars(this);
    if (shadow != null)
      Core.tweenColor(shadow.gameObject, new Color(1f, 1f, 1f, 0f), 1f);
    immobilised = false;
    ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].Stop();
    if (sounds != null)
      sounds.play(sounds.death);
    if (AIpath)
      Destroy(AIpath);
    StopAllCoroutines();
    removeAttachedGameObjects();
    alive = false;
    if (GetComponent<Rigidbody>() != null)
    {
      GetComponent<Rigidbody>().angularDrag = 3f;
      GetComponent<Rigidbody>().drag = 3f;
    }
    if (!temporarySpawned)
      return;
    Core.CharacterSpawner.spawnedCharacters.Remove(gameObject);
  }

  /// <summary>
  /// Kills the character by cutting it in half. It strips components, plays Cut_half, and spawns a
  /// ChomperHalf prefab at the same place and parent. The half inherits this inventory and night
  /// registration and is made saveable. This body drops to local y -1. dying blocks a second cut.
  /// </summary>
  public void cutMeInHalf()
  {
    if (dying)
      return;
    getInterrupted();
    removeFromPlayerAttackers();
    immobilised = false;
    sounds.destroySounds();
    destroyComponents();
    StopAllCoroutines();
    cuttingInHalf = true;
    gettingHit = false;
    dying = true;
    alive = false;
    walking = false;
    removeAttachedGameObjects();
    ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].Stop();
    GetComponent<Collider>().isTrigger = true;
    GameObject halfObject;
    if (_transform.parent != null)
      halfObject = Core.AddPrefab("Characters/ChomperHalf", _transform.localPosition, _transform.localRotation, _transform.parent.gameObject, false);
    else
      halfObject = Core.AddPrefab("Characters/ChomperHalf", _transform.position, _transform.rotation, null, false);
    Character half = halfObject.GetComponent<Character>();
    half.isActive = true;
    if (nocturnal)
    {
      Core.CharacterSpawner.spawnedCharacters.Add(halfObject);
      half.nocturnal = true;
    }
    if (GetComponent<Inventory>() != null)
    {
      Destroy(halfObject.GetComponent<Inventory>());
      ObjectCopier.AddComponent<Inventory>(halfObject, GetComponent<Inventory>());
    }
    Destroy(GetComponent<Inventory>());
    Destroy(GetComponent<Selectable>());
    Destroy(GetComponent<CapsuleCollider>());
    halfObject.GetComponent<AIPath>().speed = 0f;
    half.GetComponent<Rigidbody>().velocity = Vector3.zero;
    Core.addToSaveable(half.gameObject, true, true);
    _transform.localPosition = new Vector3(_transform.localPosition.x, -1f, _transform.localPosition.z);
  }

  /// <summary>
  /// Turns the corpse into an item named after the object in lower case. The capsule is reshaped
  /// from the deathColliders entry whose identifier matches the current clip name, and the body
  /// snaps to the ground. For NPCs the game is saved once world generation has finished. Without an
  /// animator, only the item is added.
  /// </summary>
  private void setDeathCollider()
  {
    if (!GetComponent<Item>())
    {
      Item item = gameObject.AddComponent<Item>().GetComponent<Item>();
      item.name = name.ToLower();
    }
    if (animator == null)
      return;
    GetComponent<Collider>().isTrigger = true;
    for (int index = 0; index < deathColliders.Count; ++index)
    {
      if (deathColliders[index].identifier == animator.CurrentClip.name)
      {
        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        if (capsule != null)
        {
          capsule.center = deathColliders[index].center;
          capsule.radius = deathColliders[index].radius;
          capsule.height = deathColliders[index].height;
        }
      }
    }
    isActive = false;
    _transform.position = Core.getYPos(_transform.position, PosType.normalDown2, true);
    NPC npc = GetComponent<NPC>();
    if (!(npc != null) || !Core.worldGenFinished() || Core.loadingGame)
      return;
    Core.saveManager.Save(true, true, false);
  }

  /// <summary>
  /// Removes routines, pathfinding, physics, audio, effects, NPC and dialogue components, leaving
  /// the sprite, and turns any inventory into an item inventory.
  /// </summary>
  protected void destroyComponents()
  {
    removeRoutines();
    Destroy(GetComponent<Pathfinding.FunnelModifier>());
    Destroy(GetComponent<Pathfinding.SimpleSmoothModifier>());
    if (AIpath)
      Destroy(AIpath);
    Destroy(GetComponent<Seeker>());
    Destroy(GetComponent<Rigidbody>());
    Destroy(GetComponent<AudioSource>());
    Destroy(GetComponent<CharacterEffects>());
    Destroy(GetComponent<CharacterEffect>());
    Destroy(GetComponent<CharacterSounds>());
    Destroy(GetComponent<NPC>());
    Destroy(GetComponent<CharacterDialogue>());
    if (gameObject != null && gameObject.GetComponent<Inventory>() != null)
      gameObject.GetComponent<Inventory>().invType = Inventory.InvType.itemInv;
    StopAllCoroutines();
  }

  /// <summary>
  /// Removing the animator ends all clip callbacks, so nothing more in OnAniFinish runs for this
  /// character.
  /// </summary>
  protected void destroyComponents2()
  {
    isActive = false;
    Destroy(GetComponent<tk2dSpriteAnimator>());
  }

  public void onEnterPlayerTrigger2()
  {
    enableComponents(true);
  }

  /// <summary>
  /// Temporary spawns are removed when the player leaves their trigger. Others only go dormant.
  /// </summary>
  public void onExitPlayerTrigger2()
  {
    if (temporarySpawned)
    {
      removeMe();
    }
    else
    {
      enableComponents(false);
    }
  }

  /// <summary>
  /// Switches AI, pathing, animation and this component together. An enable that changes nothing is
  /// skipped, and dummies and dead characters are left alone. Sounds stop on disable and restart as
  /// the sleeping or idle loop on enable. A forest spirit that gets disabled is removed.
  /// </summary>
  public void enableComponents(bool enable)
  {
    if (isActive && enable && enabled)
      return;
    if (dummy || !alive)
      return;
    if (!enable && sounds != null)
      sounds.destroySounds();
    if (enable && sounds != null)
    {
      if (sleeping)
        sounds.playIdleLoop(sounds.sleeping);
      else
        sounds.playIdleLoop(sounds.idleLoop);
    }
    isActive = enable;
    if (AIpath)
      AIpath.enabled = enable;
    if (animator)
      animator.enabled = enable;
    enabled = enable;
    if (enable || !forestSpirit)
      return;
    removeMe();
  }

  /// <summary>
  /// Every 4 seconds, a door or window target has a 30 percent chance (roll above 0.7) of being
  /// abandoned, unless pursuit is relentless. A target that is not a barricade ends the loop.
  /// </summary>
  private void checkIfWantToStopAttackingBarricade()
  {
    if (!(target != null))
      return;
    if (Random.Range(0f, 1f) > .7f && !relentlessPursuit)
    {
      Door door = Door.getDoorScript(target);
      Window window = target.GetComponent<Window>();
      if (door == null && window == null)
        return;
      returnToCurrentWaypoint(true);
    }
    else
      startRoutine(checkIfWantToStopAttackingBarricade, 4f, false);
  }

  /// <summary>
  /// A closed, intact door is opened by characters that can open doors, or avoided when locked or
  /// barricaded by dropping the current waypoint. Characters that can attack doors attack it, and
  /// everyone else turns back.
  /// </summary>
  private void onCollideWithDoor(Door door)
  {
    if (door.opened || door.destroyed)
      return;
    if (canOpenDoor)
    {
      Locked doorLock = door.GetComponent<Locked>();
      if (doorLock != null && doorLock.locked || door.barricaded)
      {
        if (currentWaypoint != null)
          availableWaypoints.Remove(currentWaypoint);
        returnToCurrentWaypoint();
      }
      else
        door.openClose(_transform);
    }
    else if (canAttackDoor)
      attackDoor(door);
    else
      returnToCurrentWaypoint(true);
  }

  /// <summary>
  /// Targets the window and starts one barricade give-up loop if none is running.
  /// </summary>
  public void attackWindow(Window window)
  {
    target = window.transform;
    lastKnownTargetPosition = target.position;
    setBehaviour(Character.Behaviour.chasingTarget, false);
    if (isRoutineActive("checkIfWantToStopAttackingBarricade"))
      return;
    startRoutine(checkIfWantToStopAttackingBarricade, 4f, false);
  }

  /// <summary>
  /// Stores the current path target's position before switching target, so lastKnownTargetPosition
  /// still points at where the character was heading.
  /// </summary>
  public void attackDoor(Door door)
  {
    if (AIpath && AIpath.target != null)
      lastKnownTargetPosition = AIpath.target.position;
    target = door.transform;
    setBehaviour(Character.Behaviour.chasingTarget, false);
    if (isRoutineActive("checkIfWantToStopAttackingBarricade"))
      return;
    startRoutine(checkIfWantToStopAttackingBarricade, 4f, false);
  }

  /// <summary>
  /// Ignored while inactive. Door contact goes to onCollideWithDoor. Objects tagged Jumpable are
  /// walked through by walksThroughJumpable characters. Barricaded windows in the path are attacked
  /// or avoided (banshees excepted), and other jumpables start the jump routine. Touching the
  /// player makes a banshee attack and wakes a sleeper.
  /// </summary>
  private void OnCollisionEnter(Collision collisionInfo)
  {
    if (!isActive)
      return;
    Door doorScript = Door.getDoorScript(collisionInfo.transform);
    if (doorScript != null)
      onCollideWithDoor(doorScript);
    if (collisionInfo.collider.CompareTag("Jumpable"))
    {
      if (walksThroughJumpable)
      {
        Physics.IgnoreCollision(GetComponent<Collider>(), collisionInfo.collider);
      }
      else
      {
        Window window = collisionInfo.collider.GetComponent<Window>();
        if (window != null)
        {
          if (window.barricaded && !banshee)
          {
            Physics.IgnoreCollision(GetComponent<Collider>(), collisionInfo.collider, false);
            if (isJumpableInPath())
            {
              if (canAttackDoor)
                attackWindow(window);
              else
                returnToCurrentWaypoint();
            }
          }
          else
          {
            touchedJumpableObject = collisionInfo.collider.gameObject;
            initiateJumpOverObstacle();
          }
        }
        else
        {
          touchedJumpableObject = collisionInfo.collider.gameObject;
          initiateJumpOverObstacle();
        }
      }
    }
    else
    {
      if (!collisionInfo.collider.GetComponent<Player>())
        return;
      if (banshee)
        initiateBansheeAttack();
      else if (sleeping)
        wakeup();
    }
  }

  /// <summary>
  /// Forgets the jumpable object unless a jump is in progress or pending.
  /// </summary>
  private void OnCollisionExit(Collision collisionInfo)
  {
    if (jumping || wantToJumpThroughWindow || !(collisionInfo.collider.tag == "Jumpable"))
      return;
    touchedJumpableObject = null;
  }

  /// <summary>
  /// Polls every 0.5 seconds until a jump starts. A jump begins only when the obstacle is in the
  /// path and, for windows (or any jumpable for banshees), the character's yaw is within 5 degrees
  /// of the window's facing. For example, a window at 90 accepts a yaw between 85 and 95.
  /// </summary>
  protected void initiateJumpOverObstacle()
  {
    if (jumping)
    {
      // A jump has started, so the polling routine is stopped.
      stopRoutine("initiateJumpOverObstacle", false);
    }
    else
    {
      if (!canJump)
        return;
      if (touchedJumpableObject != null && isJumpableInPath())
      {
        forceStopTurning();
        getJumpRotation();
        if (canJumpThroughWindow() || banshee)
        {
          wantToJumpThroughWindow = true;
          if (jumpingThroughWindowRotation.y == 0.0 || jumpingThroughWindowRotation.y == 360.0 || jumpingThroughWindowRotation.y == -360.0)
          {
            if (_transform.rotation.eulerAngles.y < 5f || _transform.rotation.eulerAngles.y > 355f)
            {
              jumpOverObstacle();
              return;
            }
          }
          else if (jumpingThroughWindowRotation.y == 90f || jumpingThroughWindowRotation.y == -270f)
          {
            if (_transform.rotation.eulerAngles.y < 95f && _transform.rotation.eulerAngles.y > 85f)
            {
              jumpOverObstacle();
              return;
            }
          }
          else if (jumpingThroughWindowRotation.y == 180f || jumpingThroughWindowRotation.y == -180f)
          {
            if (_transform.rotation.eulerAngles.y < 185f && _transform.rotation.eulerAngles.y > 175f)
            {
              jumpOverObstacle();
              return;
            }
          }
          else if ((jumpingThroughWindowRotation.y == 270f || jumpingThroughWindowRotation.y == -90f) && _transform.rotation.eulerAngles.y < 275f && _transform.rotation.eulerAngles.y > 265f)
          {
            jumpOverObstacle();
            return;
          }
        }
        else
          wantToJumpThroughWindow = false;
      }
      else
        wantToJumpThroughWindow = false;
      if (jumping || isRoutineActive("initiateJumpOverObstacle"))
        return;
      startRoutine(initiateJumpOverObstacle, .5f, true);
    }
  }

  /// <summary>
  /// Switches off collisions with jumpable objects for the jump. OnAniFinish switches them back on
  /// when Jump ends.
  /// </summary>
  private void jumpOverObstacle()
  {
    wantToJumpThroughWindow = false;
    switchJumpableObjectsCollision(true);
    jumping = true;
    forceStopTurning();
  }

  /// <summary>
  /// Half-angle test against fieldOfViewRange that ignores walls.
  /// </summary>
  public bool isEnemyInSight(Vector3 destPosition)
  {
    return Vector3.Angle(destPosition - _transform.position, _transform.up) < fieldOfViewRange;
  }

  /// <summary>
  /// Requires a Jumpable directly ahead within 100 units. In the current path, at least two of the
  /// first three or four nodes must also be hidden behind a Jumpable from here.
  /// </summary>
  protected bool isJumpableInPath()
  {
    Physics.Raycast(_transform.position, transform.up, out hit, 100f, 16384);
    if (hit.collider != null && hit.collider.tag == "Jumpable")
    {
      Path currentPath = GetComponent<Seeker>().GetCurrentPath();
      if (currentPath != null)
      {
        int jumpableNodes = 0;
        if (currentPath.path != null && currentPath.path.Count > 2)
        {
          if (checkForJumpable(currentPath.path[0].position))
            ++jumpableNodes;
          if (checkForJumpable(currentPath.path[1].position))
            ++jumpableNodes;
          if (checkForJumpable(currentPath.path[2].position))
            ++jumpableNodes;
          if (currentPath.path.Count > 3 && checkForJumpable(currentPath.path[3].position))
            ++jumpableNodes;
        }
        if (jumpableNodes >= 2)
          return true;
      }
    }
    return false;
  }

  private bool checkForJumpable(Int3 nodePosInt)
  {
    // Int3 stores coordinates in thousandths, so dividing by 1000 gives world units.
    Vector3 nodePosition = new Vector3(nodePosInt.x, nodePosInt.y, nodePosInt.z) / 1000f;
    Debug.DrawRay(_transform.position, nodePosition - _transform.position, Color.yellow, 5f);
    RaycastHit hitInfo;
    Physics.Raycast(_transform.position, nodePosition - _transform.position, out hitInfo, 1000f, 16384);
    if (hitInfo.collider != null && hitInfo.collider.tag == "Jumpable")
      return true;
    return false;
  }

  /// <summary>
  /// First validates target: dead characters and unknown objects are dropped, and a destroyed door
  /// or unbarricaded window falls back to superTarget. Each candidate from the view-range scan that
  /// lies inside the view cone is then raycast. With a single hit, the hit counts if it carries a
  /// CharBase and is not this character. With several hits, each also needs Core.canSee. Eating
  /// halves both the view distance and the view angle.
  /// </summary>
  private void canSeeEnemy()
  {
    if (blind || sleeping || !isActive)
      return;
    charactersInSight.Clear();
    canSeeEnemyNear = false;
    canSeeEnemyFar = false;
    if (target != null)
    {
      CharBase targetCharBase = target.GetComponent<CharBase>();
      Door doorScript = Door.getDoorScript(target);
      Window window = target.GetComponent<Window>();
      if (targetCharBase != null)
      {
        if (!targetCharBase.alive)
          target = null;
      }
      else if (doorScript != null)
      {
        if (doorScript.destroyed)
        {
          target = null;
          target = superTarget;
        }
      }
      else if (window != null)
      {
        if (!window.barricaded)
        {
          target = null;
          target = superTarget;
        }
      }
      else
        target = null;
    }
    float viewDistance = farViewDistance;
    float viewAngle = fieldOfViewRange;
    if (eating)
    {
      viewDistance = farViewDistance / 2;
      viewAngle = fieldOfViewRange / 2;
    }
    for (int index = 0; index < charactersInViewRange.Count; ++index)
    {
      if (charactersInViewRange[index] != null)
      {
        rayDirection = charactersInViewRange[index].transform.position - _transform.position;
        if (Vector3.Angle(rayDirection, _transform.up) < viewAngle)
        {
          RaycastHit[] raycastHitArray = Physics.RaycastAll(_transform.position, rayDirection, viewDistance, 16812033);
          if (raycastHitArray.Length == 1)
          {
            if (raycastHitArray[0].collider != GetComponent<Collider>())
            {
              CharBase seenCharBase = raycastHitArray[0].collider.GetComponent<CharBase>();
              if (seenCharBase != null)
              {
                if (!seenCharBase.ignoreMe && !seenCharBase.invisible && attacksFaction(seenCharBase.faction))
                  charactersInSight.Add(seenCharBase);
              }
            }
          }
          else if (raycastHitArray.Length > 1)
          {
            for (int hitIndex = 0; hitIndex < raycastHitArray.Length; ++hitIndex)
            {
              CharBase seenCharBase = raycastHitArray[hitIndex].collider.GetComponent<CharBase>();
              if (seenCharBase != null && !seenCharBase.ignoreMe && (!seenCharBase.invisible && Core.canSee(_transform, seenCharBase.transform)) && attacksFaction(seenCharBase.faction))
                charactersInSight.Add(seenCharBase);
            }
          }
        }
      }
    }
    // Any living, visible character in sight sets canSeeEnemyFar and cancels the lost-enemy timer,
    // and a newly noticed one makes an uncommitted character stop and listen. The target switches
    // to it unless the target is already the player, the character attacks only the player, or it
    // is very hungry and eating. Within nearViewDistance the near flag is set as well.
    for (int index = 0; index < charactersInSight.Count; ++index)
    {
      if (charactersInSight[index] != null && !charactersInSight[index].invisible && charactersInSight[index].alive)
      {
        canSeeEnemyFar = true;
        stopRoutine(lostEnemy, true);
        if (behaviour != Character.Behaviour.chasingTarget && behaviour != Character.Behaviour.defensive && (!canSeeEnemyNear && behaviour != Character.Behaviour.escaping && (target == null || target != null && target != charactersInSight[index].transform)))
          stopAndListenTo(charactersInSight[index].transform.position);
        if (target != Core.Player._transform && !onlyAttackPlayer && !(veryHungry && eating))
          target = charactersInSight[index].transform;
        if (Core.trueDistance(charactersInSight[index].transform.position, _transform.position) < nearViewDistance)
          canSeeEnemyNear = true;
      }
    }
  }

  /// <summary>
  /// The first entry for the faction decides. With no entry, the faction is not attacked.
  /// </summary>
  private bool attacksFaction(Faction _faction)
  {
    for (int index = 0; index < enemyTypes.Count; ++index)
    {
      if (_faction == enemyTypes[index].faction)
        return enemyTypes[index].attacks;
    }
    return false;
  }

  public void modifyAttackFaction(string factionType, bool destBool)
  {
    for (int index = 0; index < enemyTypes.Count; ++index)
    {
      if (factionType == enemyTypes[index].faction.ToString())
        enemyTypes[index].attacks = destBool;
    }
  }

  /// <summary>
  /// Also stores distanceToTarget. Within range, doors and windows always qualify. Other targets
  /// must be inside the view half-angle and be the first thing the ray hits. For example, with
  /// range 150 and a target 120 away behind a wall, it returns false.
  /// </summary>
  protected bool canAttackTarget()
  {
    if (target != null)
    {
      distanceToTarget = Core.trueDistance(_transform.position, target.position);
      float destDist = 0f;
      if (hasRangedAttack)
        destDist = wantToRangedAttackDistance;
      else
        destDist = wantToAttackDistance;
      if (distanceToTarget < destDist)
      {
        if (isTargetStatic())
          return true;
        rayDirection = target.position - _transform.position;
        if (Vector3.Angle(rayDirection, _transform.up) < fieldOfViewRange && Physics.Raycast(_transform.position, rayDirection, out hit, destDist, 16828417))
          return hit.transform == target;
      }
    }
    return false;
  }

  /// <summary>
  /// Adds the character only once, then refreshes the player's combat state.
  /// </summary>
  private void addToPlayerAttackers()
  {
    for (int index = 0; index < Core.Player.charactersAttackingMe.Count; ++index)
    {
      if (Core.Player.charactersAttackingMe[index] == this)
        return;
    }
    Core.Player.charactersAttackingMe.Add(this);
    Core.Player.checkInCombatChars();
  }

  private void removeFromPlayerAttackers()
  {
    for (int index = 0; index < Core.Player.charactersAttackingMe.Count; ++index)
    {
      if (Core.Player.charactersAttackingMe[index] == this)
      {
        Core.Player.charactersAttackingMe.Remove(this);
        Core.Player.checkInCombatChars();
      }
    }
  }

  /// <summary>
  /// Always clears PlayingAnim first, which fires any queued action even when the switch is
  /// refused. The switch is refused if the behaviour is unchanged, or while lounging, attacking or
  /// dodging, unless forced. Entering a mode sets the running flag, the sound loop, pursuit
  /// bookkeeping and the defensive phases.
  /// </summary>
  public void setBehaviour(Character.Behaviour targetBehaviour, bool force = false)
  {
    PlayingAnim = false;
    if ((behaviour == targetBehaviour || lounging || attacking || dodging) && !force)
      return;
    if (animator != null)
      animator.Resume();
    behaviour = targetBehaviour;
    dodging = false;
    wantToJumpThroughWindow = false;
    stopRoutine("waitAfterReachingWaypoint", false);
    if (behaviour == Character.Behaviour.escaping)
    {
      running = true;
      stopTurning();
    }
    if (behaviour == Character.Behaviour.chasingTarget)
    {
      stopRoutine("lostEnemy", false);
      running = true;
      stopTurning();
      // Growling starts the repeating growl loop and alerts allies, so it is skipped while a growl
      // is pending.
      if (!waitingToGrowl && target != null)
        growl();
      if (target == Core.Player._transform)
        addToPlayerAttackers();
      if (sounds != null)
        sounds.playIdleLoop(sounds.aggressive);
    }
    if (behaviour == Character.Behaviour.idle || behaviour == Character.Behaviour.walking)
    {
      running = false;
      // Calm modes leave the player's attacker list unless the player is still the target.
      if (target == null || target != null && target != Core.Player._transform)
        removeFromPlayerAttackers();
      if (sounds != null)
      {
        if (sleeping)
          sounds.playIdleLoop(sounds.sleeping);
        else
          sounds.playIdleLoop(sounds.idleLoop);
      }
      if (aiming)
        aimingReturn = true;
    }
    if (behaviour == Character.Behaviour.listening)
      stopTurning();
    if (behaviour == Character.Behaviour.defensive)
    {
      stopRoutine("lostEnemy", false);
      stopTurning();
      if (usesDefensiveStart)
      {
        defensive = true;
        startingDefensive = true;
      }
      if (banshee)
        bansheeAgitated();
      if (sounds != null)
        sounds.playIdleLoop(sounds.defensive);
      if (AIpath)
        AIpath.setTarget(target);
    }
    else
    {
      defensive = false;
      endingDefensive = false;
    }
    if (behaviour == Character.Behaviour.chasingTarget || behaviour == Character.Behaviour.running)
    {
      running = true;
      resetAvailableWaypoints();
      if (sounds != null)
        sounds.playIdleLoop(sounds.aggressive);
    }
    // Any moving mode sets flying for fliers and restarts the take-off each time the mode changes.
    if (behaviour != Character.Behaviour.idle && behaviour != Character.Behaviour.listening && (behaviour != Character.Behaviour.defensive && flier))
    {
      flying = true;
      startingFlight = true;
    }
    assignIdleClip();
  }

  /// <summary>
  /// Sends every living, aggressive character on layer 11 within range that is not already chasing
  /// running toward this position. No layer mask is passed, so the layer test does the filtering.
  /// </summary>
  protected void alertCharactersInArea(float range, CharacterType characterType)
  {
    if (this._transform == null)
      return;
    foreach (Collider collider in Physics.OverlapSphere(this._transform.position, range))
    {
      if (collider != null && collider.gameObject != null && collider.gameObject.layer == 11)
      {
        Character character = collider.gameObject.GetComponent<Character>();
        if (character != null && character.alive && (character.aggressive && character.behaviour != Character.Behaviour.chasingTarget))
        {
          character.setBehaviour(Character.Behaviour.running, false);
          if (character.AIpath != null)
            character.AIpath.setTarget(this._transform.position);
          else if (Core.displayTestMessages)
            Debug.Log("No AIPath on char when alerting " + character.name, character);
        }
      }
    }
  }

  /// <summary>
  /// Ignores alerts about itself. Takes the given target and reacts as to a near sighting.
  /// isBeingAlerted stays set for 0.5 to 1.5 seconds so a resulting runAway does not alert others
  /// again.
  /// </summary>
  public void beAlerted(Transform destTarget)
  {
    if (destTarget == _transform)
      return;
    isBeingAlerted = true;
    startRoutine(waitToStopBeingAlerted, .5f, 1.5f, false);
    target = destTarget;
    onSeeEnemyNear();
  }

  private void waitToStopBeingAlerted()
  {
    isBeingAlerted = false;
  }

  /// <summary>
  /// Passes this character's target to every other layer 11 character in range. Nothing happens
  /// without a target.
  /// </summary>
  protected void alertCharactersInArea(float range)
  {
    foreach (Collider collider in Physics.OverlapSphere(this._transform.position, range))
    {
      if (collider != GetComponent<Collider>() && collider.gameObject.layer == 11)
      {
        Character character = collider.gameObject.GetComponent<Character>();
        if (character != null && target != null)
          character.beAlerted(target);
      }
    }
  }

  /// <summary>
  /// Looks for lures of this character's lureType within 500 units. Thrown lures count only once
  /// they are on the ground, and a chasing character considers lures only when very hungry. The
  /// closest lure becomes the target and path goal, and very hungry characters drop to walking.
  /// Eating starts when OnTargetReached reaches the lure.
  /// </summary>
  private void checkForLure()
  {
    Collider[] colliderArray = Physics.OverlapSphere(_transform.position, 500f, 24576);
    List<GameObject> lures = new List<GameObject>();
    for (int index = 0; index < colliderArray.Length; ++index)
    {
      Lure lure = colliderArray[index].GetComponent<Lure>();
      if (lure && (behaviour != Character.Behaviour.chasingTarget || veryHungry) && lure.type == lureType)
      {
        ThrownItem thrownItem = lure.GetComponent<ThrownItem>();
        if (thrownItem == null || thrownItem.onGround)
          lures.Add(colliderArray[index].gameObject);
      }
    }
    if (lures.Count <= 0)
      return;
    GameObject closestLure = Core.getClosestFrom(lures, _transform.position);
    headingForLure = true;
    if (veryHungry)
      setBehaviour(Character.Behaviour.walking, false);
    target = closestLure.transform;
    if (!AIpath)
      return;
    AIpath.setTarget(closestLure.transform);
  }

  /// <summary>
  /// Removes temporary spawns over 3500 units from the player, nocturnal ones in daylight above 0.3
  /// ambient light, despawn-flagged ones over 1500 away or fully faded, and forest spirits once the
  /// player is inside. Territorial characters far from spawn turn back, a chase without a target
  /// ends, and an unparented location member goes home.
  /// </summary>
  private void checkStuff()
  {
    checkForLure();
    runNextActivity();
    if (temporarySpawned && Core.trueDistance(Core.Player._transform.position, _transform.position) > 3500.0)
      removeMe();
    if (nocturnal && Core.isDay() && Core.Controller.AmbientLight > .3f)
      removeMe();
    if (wantToDespawn && (Core.trueDistance(Core.Player._transform.position, _transform.position) > 1500.0 || sprite != null && sprite.color.a <= 0.0))
      removeMe();
    if (territorial && target != null && (Core.trueDistance(_transform.position, spawnPoint) > 1300.0 && Core.trueDistance(target, _transform) > 200.0))
      returnToCurrentWaypoint(true);
    if (forestSpirit && Core.Player.isInside)
      removeMe();
    if (behaviour == Character.Behaviour.chasingTarget && target == null)
      returnToCurrentWaypoint();
    if (baseLocation != null && _transform.parent == null)
      returnToBaseLocation();
  }

  /// <summary>
  /// Makes a window or door within 50 units straight ahead the target.
  /// </summary>
  private void checkIfBarricadedInPath()
  {
    RaycastHit hitInfo;
    if (!Physics.Raycast(_transform.position, _transform.up, out hitInfo, 50f))
      return;
    Window window = hitInfo.collider.GetComponent<Window>();
    Door doorScript = Door.getDoorScript(hitInfo.transform);
    if (window == null && doorScript == null)
      return;
    target = hitInfo.collider.transform;
  }

  private IEnumerator checkIfStuck()
  {
    whereWasPreviously = Vector3.zero;
    yield return new WaitForSeconds(Random.Range(2.8f, 3f));
    if ((behaviour == Character.Behaviour.chasingTarget || behaviour == Character.Behaviour.walking || behaviour == Character.Behaviour.escaping || behaviour == Character.Behaviour.running) && Core.trueDistance(whereWasPreviously, _transform.position) < 50.0)
      imStuck();
    whereWasPreviously = _transform.position;
  }

  private void imStuck()
  {
    Debug.Log("I'm stuck at " + _transform.position, gameObject);
  }

  /// <summary>
  /// Collects living CharBase colliders within farViewDistance, doubled for a defensive banshee, as
  /// candidates for canSeeEnemy.
  /// </summary>
  private void checkForCharactersInViewRange()
  {
    this.charactersInViewRange.Clear();
    float viewDistance = (float) this.farViewDistance;
    if (this.banshee && this.behaviour == Character.Behaviour.defensive)
      viewDistance *= 2f;
    foreach (Collider collider in Physics.OverlapSphere(this._transform.position, viewDistance, 2048))
    {
      CharBase charBase = collider.GetComponent<CharBase>();
      if (charBase != null && charBase != this && charBase.alive)
        this.charactersInViewRange.Add(collider);
    }
  }

  /// <summary>
  /// Growls only at a player or a character. It alerts nearby aggressive characters within 500
  /// units and schedules the next growl check in 6 to 30 seconds.
  /// </summary>
  private void growl()
  {
    if (target != null && (target.GetComponent<Player>() || target.GetComponent<Character>()) && sounds != null)
      sounds.playGrowl();
    waitingToGrowl = true;
    alertCharactersInArea(500f, CharacterType.ChomperBlue);
    startRoutine(waitToGrowl, 6f, 30f, false);
  }

  /// <summary>
  /// Keeps growling while the character chases and is waiting to growl. Any other behaviour ends
  /// the loop.
  /// </summary>
  private void waitToGrowl()
  {
    if (dying || isRoutineActive("waitToGrowl"))
      return;
    if (behaviour == Character.Behaviour.chasingTarget)
    {
      if (!waitingToGrowl)
        return;
      growl();
    }
    else
      waitingToGrowl = false;
  }

  /// <summary>
  /// Places a freshly spawned character in the player's big location, or the location around it, on
  /// that location's inside waypoints with egg laying on. A second later it is sent to a random
  /// waypoint. Without a location, nothing changes.
  /// </summary>
  public void onSpiderSpawn()
  {
    Location location = Core.Player.whereAmI.bigLocation;
    if (location == null)
      location = Helpers.GetLocation(transform);
    if (!(location != null))
      return;
    transform.parent = location.transform;
    setWaypoints(location.waypointsInside);
    baseLocation = location;
    usesInsideWaypoints = true;
    noWaypoints = false;
    wantToLayEggs = true;
    isActive = true;
    Core.Controller.Invoke(() =>
    {
      gotoRandomWaypoint();
    }, 1f, true);
  }

  /// <summary>
  /// Starts only when the path target is still the waypoint the character was sent to. It freezes
  /// the body and spawns the egg result 30 seconds later.
  /// </summary>
  private void layEggs()
  {
    if (!(currentWaypoint != null) || !(AIpath != null) || AIpath.target != currentWaypoint.transform)
      return;
    forceStopTurning();
    layingEggs = true;
    GetComponent<Rigidbody>().constraints = freezeConstraints;
    startRoutine(waitToSpawnEgg, 30f, false);
  }

  /// <summary>
  /// Inside a location, leaves an infection splat at ground decal height and removes the character.
  /// Outside one, the character stays and a message is logged in test mode.
  /// </summary>
  private void waitToSpawnEgg()
  {
    if (!alive)
      return;
    Location location = Helpers.GetLocation(transform);
    Transform t = null;
    if (location != null)
      t = location.transform;
    if (t != null)
    {
      GameObject splat = Core.AddPrefab("Traps/infection_splat", Core.getYPos(_transform.position, PosType.decal1, true), Quaternion.Euler(90f, 0f, 0f), t.gameObject, true);
      Infection infection = splat.GetComponent<Infection>();
      if (infection != null)
        infection.init();
      removeMe();
    }
    else
    {
      if (!Core.displayTestMessages)
        return;
      Debug.LogError("spider has nowhere to lay eggs", gameObject);
    }
  }

  /// <summary>
  /// Activity version of rangedAttack. It spawns the named pooled prefab instead of the attack
  /// sensor, uses no ammo, and completes the throwProjectile activity. Damage still comes from
  /// currentAttack.
  /// </summary>
  public void spawnProjectile(string _projectileType, Transform _target = null)
  {
    if (_target == null)
    {
      Debug.LogError("No target to throw projectile at", gameObject);
    }
    else
    {
      if (sounds != null)
        sounds.play(sounds.attack1);
      Quaternion to = Quaternion.LookRotation(_target.position - _transform.position);
      Transform projectile = Core.AddPooledPrefab(_projectileType, _transform.position + new Vector3(0.0f, 2f, 0.0f), Quaternion.Euler(90f, to.eulerAngles.y + Random.Range(-accuracy, accuracy), 0.0f));
      if (projectile == null)
      {
        Debug.LogError("Projectile " + _projectileType + " not found!");
      }
      else
      {
        Physics.IgnoreCollision(projectile.GetComponent<Collider>(), GetComponent<Collider>());
        Bullet bullet = projectile.GetComponent<Bullet>();
        if (bullet != null)
        {
          bullet.objectThatSpawnedMe = _transform;
          bullet.damage = currentAttack.damage;
        }
        ThrownItem thrownItem = projectile.GetComponent<ThrownItem>();
        if (thrownItem != null)
        {
          Vector3 throwDirection = Quaternion.Euler(0f, Random.Range(-accuracy, accuracy), 0.0f) * (_target.position - _transform.position);
          thrownItem.GetComponent<Rigidbody>().velocity = throwDirection.normalized * 1000f;
          thrownItem.GetComponent<Rigidbody>().AddTorque(0f, 225000f, 0f);
          thrownItem.thrown = true;
          thrownItem.objectThatSpawnedMe = _transform;
          thrownItem.damage = currentAttack.damage;
        }
        Explodes explodes = projectile.GetComponent<Explodes>();
        if (explodes)
          explodes.objectThatSpawnedMe = _transform;
        FastProjectile fastProjectile = projectile.GetComponent<FastProjectile>();
        if (fastProjectile != null)
          fastProjectile.ignoreCollisionsWith = GetComponent<Collider>();
        completeActivity(Character.Activity.Type.throwProjectile);
      }
    }
  }

  /// <summary>
  /// Path arrival handler. A chaser that still sees its enemy or is at a door or window ignores
  /// arrival. An escaping hit-and-run character with no path target attacks again, and reaching the
  /// hiding place sets hiding. Otherwise, except for escaping fliers, the character goes idle,
  /// completes a matching goToObject activity, lays eggs or waits 3 to 8 seconds before moving on,
  /// and eats a reached lure.
  /// </summary>
  public void OnTargetReached(Transform reachedTarget)
  {
    if (behaviour == Character.Behaviour.chasingTarget && (enemyInSight || target != null && (Door.getDoorScript(target) || target.GetComponent<Window>())))
      return;
    if (behaviour != Character.Behaviour.idle)
      forceStopTurning();
    if (behaviour == Character.Behaviour.escaping)
    {
      if (target != null && attackType == AttackType.hitAndRun && AIpath.target == null)
      {
        attackCharacter(target);
        return;
      }
      if (hidingPlace != null && AIpath.target == hidingPlace.transform)
        hiding = true;
    }
    if ((!flier || flier && behaviour != Character.Behaviour.escaping) && behaviour != Character.Behaviour.idle)
    {
      setBehaviour(Character.Behaviour.idle, false);
      if (!isRoutineActive("waitToPlayIdleAnim"))
        startRoutine(waitToPlayIdleAnim, 1f, 5f, false);
      if (reachedTarget != null)
      {
        checkIfCompletedActivity(reachedTarget);
        Waypoint waypoint = reachedTarget.GetComponent<Waypoint>();
        if (waypoint != null)
        {
          // Egg layers lay only at the waypoint they were sent to, and only if it is inside.
          if (wantToLayEggs && currentWaypoint != null && waypoint == currentWaypoint)
          {
            if (waypoint.inside)
              layEggs();
          }
          else if ((availableWaypoints.Count > 0 || noWaypoints) && !isRoutineActive("waitAfterReachingWaypoint"))
            startRoutine(waitAfterReachingWaypoint, 3f, 8f, false);
        }
        if (reachedTarget.tag == "Lure" && !eating)
          eat(reachedTarget);
      }
      else
        waitAfterLosingSightOfEnemy();
    }
  }

  /// <summary>
  /// Goes idle, tries a new wander point for no-waypoint characters, and drops the unreachable
  /// waypoint. With one waypoint left, the character becomes dontMove.
  /// </summary>
  public void onPathFailed()
  {
    setBehaviour(Character.Behaviour.idle, false);
    if (noWaypoints)
      gotoNextWaypoint(null, Character.Behaviour.walking);
    if (currentWaypoint != null && waypoints.Count > 0 && availableWaypoints.Count > 0)
    {
      availableWaypoints.Remove(currentWaypoint);
      if (availableWaypoints.Count == 1)
      {
        if (Core.displayTestMessages)
          Debug.Log("dontMove", gameObject);
        dontMove = true;
      }
      returnToCurrentWaypoint(true);
    }
  }

  /// <summary>
  /// Starts the Eat_Start, Eat_Loop and Eat_Return sequence and registers with the Lure.
  /// processAnims drains one lure health point per frame of the loop.
  /// </summary>
  private void eat(Transform transformToEat)
  {
    forceStopTurning();
    startingEating = true;
    headingForLure = false;
    eating = true;
    objectBeingEaten = transformToEat.gameObject;
    if (!objectBeingEaten.GetComponent<Lure>())
      return;
    objectBeingEaten.GetComponent<Lure>().eatingCharacters.Add(this);
  }

  /// <summary>
  /// Plays Eat_Return. eating is cleared and the route resumes when that clip completes.
  /// </summary>
  public void stopEating()
  {
    endingEating = true;
    headingForLure = false;
    objectBeingEaten = null;
  }

  public override void getHit(float Damage)
  {
    getHit(Damage, null, false, false, false, true, false);
  }

  /// <summary>
  /// NPCs take damage only from the player. At zero health or below, the character is cut in half
  /// when the hit allows it and it is neither trapped nor jumping, and otherwise dies. A survivor
  /// may be staggered, and turns hostile if the player hit it. After a normal hit from another
  /// faction it chases or flees by cowardiness: high flees 50 percent of the time, medium 20, low
  /// 5. Interrupting hits end actions and start hit recovery.
  /// </summary>
  public override void getHit(float Damage, Transform attackerTransform, bool canCutInHalf, bool byPlayer, bool canInterrupt, bool normalHit = true, bool showRedScreen = false)
  {
    if (!alive)
      return;
    Character character = null;
    if (attackerTransform != null)
    {
      if (attackerTransform.GetComponent<Player>())
        byPlayer = true;
      character = attackerTransform.GetComponent<Character>();
    }
    if (GetComponent<NPC>() && !byPlayer)
      return;
    if (normalHit)
    {
      forceStopTurning();
      Core.sendTriggerInfo(gameObject, EventTrigger.Type.onGetAttacked, false);
    }
    health -= Damage;
    if (byPlayer)
      Core.UI.enemyHealthBar.show(gameObject);
    if (sounds != null && normalHit)
      sounds.playGetHitByAxe1();
    if (health <= 0.0)
    {
      if (canCutInHalf && !this.cutInHalf && (this.canBeCutInHalf && Random.Range(0f, 1f) > 0.0) && (!this.inBearTrap && !this.jumping))
      {
        this.cutMeInHalf();
      }
      else
      {
        this.die();
      }
    }
    else
    {
      if (canInterrupt && !dontGetInterrupted && (!wakingUp && !sleeping && !jumping))
        gettingHit = true;
      if (byPlayer)
      {
        aggressive = true;
        if (aggressiveness == Aggressiveness.neutral)
          aggressiveness = Aggressiveness.attackOnSight;
      }
      if (character == null || character != null && character.faction != faction)
      {
        if (normalHit)
        {
          if (behaviour != Character.Behaviour.escaping)
          {
            setBehaviour(Character.Behaviour.chasingTarget, false);
            if (byPlayer)
              attackPlayer();
          }
          if (cowardiness == Cowardiness.always)
            tryToRunAway();
          else if (cowardiness == Cowardiness.high)
          {
            if (Random.Range(0f, 1f) > .5f)
              tryToRunAway();
            else
              attackCharacter(attackerTransform);
          }
          else if (cowardiness == Cowardiness.medium)
          {
            if (Random.Range(0f, 1f) > .8f)
              tryToRunAway();
            else
              attackCharacter(attackerTransform);
          }
          else if (cowardiness == Cowardiness.low)
          {
            if (Random.Range(0f, 1f) > .95f)
              tryToRunAway();
            else
              attackCharacter(attackerTransform);
          }
          else if (cowardiness == Cowardiness.never)
            attackCharacter(attackerTransform);
        }
      }
      if (!canInterrupt)
        return;
      getInterrupted();
      recoverFromHit();
    }
  }

  /// <summary>
  /// Flees from the target. With no target it flees from a point one unit behind itself, so it runs
  /// forward.
  /// </summary>
  private void tryToRunAway()
  {
    if (target != null)
      runAway(target.position);
    else
      runAway(_transform.position + (_transform.up * -1f));
  }

  public void initiateBansheeAttack()
  {
    die();
  }

  /// <summary>
  /// Plays the attack sound, spawns the scream effect, alerts characters within 1500 units about
  /// its target, and spawns two ChomperRed characters within 2000 units.
  /// </summary>
  public void bansheeScream()
  {
    if (sounds != null)
      sounds.play(sounds.attack1);
    Core.AddPrefab("FX/BansheeScream", _transform.position, Quaternion.Euler(90f, 0.0f, 0.0f), null, false);
    alertCharactersInArea(1500f);
    Core.CharacterSpawner.spawnCharacterAround(gameObject, Vector3.zero, 2000f, "ChomperRed", true, false, true, false);
    Core.CharacterSpawner.spawnCharacterAround(gameObject, Vector3.zero, 2000f, "ChomperRed", true, false, true, false);
  }

  /// <summary>
  /// Schedules one lounge attempt 1 to 2 seconds later. Repeated calls do nothing while one is
  /// pending.
  /// </summary>
  protected void wantToLounge()
  {
    if (waitingToLounge)
      return;
    waitingToLounge = true;
    startRoutine(waitToLounge, 1f, 2f, false);
  }

  private void waitToLounge()
  {
    if (!waitingToLounge || isPerformingAction())
      return;
    startLounging();
  }

  protected bool isPerformingAction()
  {
    return jumping || dodging || (dying || recoveringFromAttack || recoveringFromHit) || attacking ? true : false;
  }

  /// <summary>
  /// Starts an Attack2 special attack only when a ray toward the target, within 1000 units, hits
  /// the target first. The lunge itself comes from the clip's Lounge frame event.
  /// </summary>
  protected void startLounging()
  {
    if (target != null && Physics.Raycast(_transform.position, target.position - _transform.position, out hit, 1000f, 51201) && (hit.collider.transform == target))
    {
      forceStopTurning();
      attacking = true;
      specialAttacking = true;
      if (sounds != null)
        sounds.play(sounds.attack2);
    }
    waitingToLounge = false;
  }

  protected void lounge()
  {
    if (!(target != null))
      return;
    lounge(target.position);
  }

  /// <summary>
  /// Launches toward the position at wantToJumpDistance * 5 units per second, so 40 gives 200.
  /// lounging and attacking stay set until the attack clip ends.
  /// </summary>
  protected void lounge(Vector3 position)
  {
    attacking = true;
    lounging = true;
    GetComponent<Rigidbody>().velocity = -(_transform.position - position).normalized * wantToJumpDistance * 5f;
  }

  /// <summary>
  /// Cancels every current action, turning, eating and a pending growl when the character is
  /// staggered or killed.
  /// </summary>
  private void getInterrupted()
  {
    forceStopTurning();
    attacking = false;
    specialAttacking = false;
    waitingToLounge = false;
    dodging = false;
    lounging = false;
    eating = false;
    forceStopTurning();
    waitingToGrowl = false;
  }

  /// <summary>
  /// Unregisters from the player, locations and the spawner. A forest spirit stops its particles
  /// and is destroyed after 3 seconds without dying. Anything else dies, which fires its death
  /// trigger, and is destroyed.
  /// </summary>
  protected void removeMe()
  {
    removeFromPlayerAttackers();
    removeCheckingOutFromLocation();
    if (temporarySpawned)
      Core.CharacterSpawner.spawnedCharacters.Remove(this.gameObject);
    if (forestSpirit)
    {
      Core.chasedByForestSpirit = false;
      AudioController.Stop("my_heaven", 10f);
      ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
      for (int index = 0; index < componentsInChildren.Length; ++index)
        componentsInChildren[index].Stop();
      Invoke("DestroyMe", 3f);
    }
    else
    {
      die();
      Destroy(gameObject);
    }
  }

  protected void DestroyMe()
  {
    Destroy(gameObject);
  }

  /// <summary>
  /// Removes the visible and audible components, and then this component itself.
  /// </summary>
  protected void disappear()
  {
    Destroy(GetComponent<tk2dSpriteAnimator>());
    Destroy(GetComponent<tk2dSprite>());
    Destroy(GetComponent<CharacterSounds>());
    Destroy(GetComponent<AnimationPlay>());
    Destroy(GetComponent<Character>());
  }

  /// <summary>
  /// Neutral characters ignore sightings in onSeeEnemyNear until the player hits them.
  /// </summary>
  public void calmDown()
  {
    aggressiveness = Aggressiveness.neutral;
    this.setBehaviour(Character.Behaviour.idle, false);
  }
}
