/*
 * Runs a world object that the player can hit and destroy, drag, switch on and off, search, disarm
 * or pick up, routing each click to one of these actions. Awake caches sibling components and
 * flags first. init then applies the current field values: it turns on powered switchables, fills
 * health and restores the destroyed look. It runs from Start, and also from OnEnable once world
 * generation has finished and no game is loading. activate is the click entry point; it tries the
 * handlers in a fixed order and stops at the first one that returns. SaveState copies these fields
 * and some sibling component states out for saving, and loadValues writes them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

[AddComponentMenu("Darkwood/Item")]
public partial class Item :  MonoBehaviour
{
    /// <summary>
    /// Display text or localization key: refreshName may overwrite it, and getRealName looks it up
    /// in the Items table, first with a "_name" suffix and then as is.
    /// </summary>
    public string name;
    public int damage;
    public bool destructible;
    public string hitParticlePrefab;
    public string destroyParticlePrefab;
    public bool draggable;
    /// <summary>
    /// init copies maxHealth into this only when it is 0, no game is loading and the item is not
    /// destroyed, so a saved nonzero value is kept.
    /// </summary>
    public int health;
    public int maxHealth;
    /// <summary>
    /// Marks an item lying on the ground as a pickup whose contents sit in inventory slot 0;
    /// activate hands them to the player, and refreshName and getRealName name the item from them.
    /// </summary>
    public bool isDroppedItem;
    public InvItem invItem;
    public bool burnable;
    public UnityEngine.Object burnPrefab;
    public float disarmChance;
    /// <summary>
    /// While this is above zero and the item has not been searched, openInventory sends the player
    /// to disarm instead of opening the inventory.
    /// </summary>
    public float disarmTime;
    public bool switchable;
    public bool isOn;
    public bool hasPower;
    public bool isSelectable;
    public bool isLight;
    [HideInInspector]
    public bool isLure;
    bool hasRigidbody;
    bool hasAnimator;
    /// <summary>
    /// When true, openInventory does nothing until the item is destroyed.
    /// </summary>
    public bool destroyToAccessInventory;
    public bool destroyed;
    /// <summary>
    /// init calls updateGraph only when this is set, while OnEnable calls it on every enable
    /// regardless.
    /// </summary>
    public bool updateGraphPenalty;
    public int graphTag;
    public int graphUpdateSize = 1;
    private List<GraphNode> affectedNodes;
    /// <summary>
    /// Set by empDisable and cleared by enable, which Update calls once disableTime seconds have
    /// passed since timeDisabled.
    /// </summary>
    public bool disabled;
    public bool searched;
    public bool beingDragged;
    public bool isInside;
    public GroundType groundType;
    public string hitSound = "character_hitByAxe";
    public string destroySound = "character_hitByAxe";
    public ItemLight itemLight;
    private Inventory inventory;
    public Constructible constructible;
    public bool removeOnDestroy;
    public bool removeAnimatorOnDestroy;
    public string destroyedSprite;
    public string destroyedAnim;
    public GameObject shadow;
    Vector3 shadowPosition;
    private ItemSounds sounds;
    public tk2dSprite sprite;
    public tk2dSpriteAnimator animator;
    public List<ParticleSystem> particlesWhileOn;
    Transform _transform;
    Transform shadowTransform;

    /// <summary>
    /// Set by startBeingDisarmed; onTriggerFire clears it and stops the player's progress bar if
    /// the player was the one disarming.
    /// </summary>
    public Transform transformDisarmingMe;
    public bool initialized;

    float timeDisabled;
    float disableTime;

    /// <summary>
    /// Number of invItem units given to the player by a successful disarm.
    /// </summary>
    public int invItemAmount = 1;
    /// <summary>
    /// Last value passed to setPowerIntensity; for lights it also becomes the light's target
    /// intensity.
    /// </summary>
    public float powerIntensity = 1f;

    /// <summary>
    /// Looks the component up on every read instead of using the cached inventory field.
    /// </summary>
    public bool hasInventory => GetComponent<Inventory>() != null;

    /// <summary>
    /// Caches references and derived flags before Start or OnEnable run; init, openInventory and
    /// activate rely on sounds, inventory and constructible being set here.
    /// </summary>
    void Awake()
    {
        _transform = transform;
        Lure lure = GetComponent<Lure>();
        if (lure != null)
        {
            isLure = true; 
        }

        sounds = GetComponent<ItemSounds>();
        constructible = GetComponent<Constructible>();

        if (GetComponent<Selectable>()) {
            isSelectable = true;
        }

        if (shadow != null) { 
            // The shadow's local y is moved into z and y is fixed at -1: local (2, 5, 0) gives the
            // offset (2, -1, 5), which Update adds to the world position.
            shadowPosition = new Vector3(shadow.transform.localPosition.x, -1, shadow.transform.localPosition.y);
            shadowTransform = shadow.transform;
        }

        // The sprite is searched on this object first and then in children, but only when none was
        // assigned in the inspector.
        if (sprite == null)
            sprite = GetComponent<tk2dSprite>();

        if (sprite == null)
            sprite = GetComponentInChildren<tk2dSprite>();

        if (animator == null)
            animator = GetComponentInChildren<tk2dSpriteAnimator>();

        if (animator != null)
        {
            hasAnimator = true;
            // Lets animation frames carrying an event chain into another clip through
            // animationTriggerListener.
            animator.AnimationEventTriggered += animationTriggerListener;
        }

        if (GetComponent<Rigidbody>() != null)
        {
            hasRigidbody = true;
        }

        if (isLight)
        {
            itemLight = GetComponent<ItemLight>();
        }

        inventory = GetComponent<Inventory>();
        affectedNodes = new List<GraphNode>();
    }

    /// <summary>
    /// Sets initialized first so OnEnable will not call init again; Start calls it without
    /// checking.
    /// </summary>
    private void init()
    {
        initialized = true;

        // Restores a saved lit state only when both isOn and hasPower are true; because isOn is
        // already true, turnOn skips the flicker effect.
        if (switchable && isOn && hasPower) {
            turnOn();
        }

        if (sounds != null)
        {
            checkGround();
        }
        if (isDroppedItem) {
            refreshName();
        }

        // A fresh item with health 0 and maxHealth 50 starts at 50; while a game is loading, the
        // value from the save stays as it is.
        if (!Core.loadingGame && health == 0 && !destroyed) {
            health = maxHealth;
        }
        // Restores the destroyed sprite and animation without the sounds, particles and triggers
        // that die produces.
        if (destroyed) {
            setDeathState();
        }

        if (updateGraphPenalty) { 
            updateGraph();
        }

        updateLitNodes();
    }

    /// <summary>
    /// The trigger's name is applied first; for a dropped item, the localized name of the type in
    /// slot 0 then replaces it.
    /// </summary>
    public void refreshName() {
        var trigger = GetComponent<Trigger>();
        if (trigger != null && trigger.triggeredName != string.Empty)
            name = trigger.triggeredName;

        if (isDroppedItem && inventory != null && inventory.slots.Count > 0)
        {
            InvItemClass itemType = inventory.slots[0].invItem;
            if (!InvItemClass.isNull(itemType))
            {
                name = Language.Get(itemType.type + "_name", "Items");
            }
        }
    }

    /// <summary>
    /// Freezes rotation and all three position axes, so physics can no longer move the body.
    /// </summary>
    public void rigidbodyFreezeAll()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
        }
    }

    /// <summary>
    /// A stackable dropped item returns its stored name plus the count, without localization: name
    /// "Rope" with amount 12 gives "Rope (12)". Otherwise it returns the Items table entry for name
    /// + "_name" if that key exists, else the entry for name itself.
    /// </summary>
    public string getRealName()
    {
        if (isDroppedItem && inventory != null && inventory.slots.Count > 0)
        {
            InvItemClass itemType = inventory.slots[0].invItem;
            if (!InvItemClass.isNull(itemType) && itemType.baseClass.stackable)
            {
                return name + " (" + itemType.amount + ")";
            }
        }
        if (Language.HasKey(name + "_name", "Items"))
            return Language.Get(name + "_name", "Items");

        return Language.Get(name, "Items");
    }

    void Start()
    {
        init();
    }

    /// <summary>
    /// Calls init early only outside loading and after world generation. It calls updateGraph on
    /// every enable and starts a new waitToUpdateWhenMoved loop.
    /// </summary>
    void OnEnable()
    {
        if (!Core.loadingGame && Core.worldGenFinished() && !initialized) {
            init();
        }
        
        updateGraph();

        StartCoroutine(waitToUpdateWhenMoved());
    }

    public void startBeingDisarmed(Transform _transformDisarmingMe)
    {
        transformDisarmingMe = _transformDisarmingMe;
    }

    public void onTriggerFire()
    {
        if (transformDisarmingMe == Core.Player._transform)
        {
            Core.Player.progressBar.stop();
        }
        transformDisarmingMe = null;
    }

    /// <summary>
    /// Polls at a random 0.2 to 0.5 second interval, so many items check on different frames; the
    /// ground is sampled again only while the rigidbody is awake.
    /// </summary>
    public IEnumerator waitToCheckGround()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 0.5f));
            if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().IsSleeping())
            {
                checkGround();
            }
        }
    }

    /// <summary>
    /// One second after it starts, and only if the item is still being dragged, casts a ray from
    /// the item toward the player on layers 0 and 15, limited to the distance Core.trueDistance
    /// returns. Any hit ends the drag; with no hit, the coroutine starts itself again, so the check
    /// repeats about once a second.
    /// </summary>
    IEnumerator waitToCheckWhileDragging()
    {

        yield return new WaitForSeconds(1f);

        if (beingDragged)
        {
            bool canDrag = true;
            RaycastHit hit;
            if (Physics.Raycast(transform.position, Core.Player._transform.position - transform.position, out hit, Core.trueDistance(Core.Player._transform.position, transform.position), (1 << 0) | (1 << 15)))
            {
                canDrag = false;
                stopDragging();
            }

            if (canDrag)
            {
                StartCoroutine(waitToCheckWhileDragging());
            }
        }
    }

    /// <summary>
    /// Casts downward from 300 units above the item over 1000 units on layer 1, so for an item at y
    /// = 0 it covers y = 300 down to y = -700. If the first collider hit has a Ground component,
    /// its inside flag and ground type are copied. With no hit or no Ground, the item counts as
    /// outside on grass.
    /// </summary>
    void checkGround()
    {
        RaycastHit hit;

        if (Physics.Raycast(transform.position + new Vector3(0, 300f, 0), new Vector3(0, -1, 0), out hit, 1000, 1 << 1))
        {
            Ground groundScript = hit.collider.GetComponent<Ground>();

            if (groundScript != null)
            {
                if (groundScript.isInside)
                {
                    isInside = true;
                }
                else
                {
                    isInside = false;
                }

                groundType = groundScript.groundType;

                return;
            }
        }

        isInside = false;
        groundType = GroundType.grass;
    }

    /// <summary>
    /// Does three independent jobs: it keeps the shadow under a moving rigidbody, holds a finished
    /// destroyed animation, and re-enables after an EMP timeout.
    /// </summary>
    void Update()
    {
        if (hasRigidbody && GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().IsSleeping() && shadow != null)
        {
            shadowTransform.position = _transform.position + shadowPosition;
            // Resets the shadow to face straight down each frame, whatever rotation the body has.
            shadowTransform.eulerAngles = new Vector3(90, 0, 0);
        }

        if (hasAnimator && animator != null && destructible && destroyed)
        {
            // While a destroyed item's clip is not on its last frame, Update returns here, so the
            // re-enable check below also waits until that frame.
            if (animator.CurrentFrame != animator.CurrentClip.frames.Length - 1)
                return;

            // Only the destroyedAnim clip is stopped, which holds it on its final frame.
            if (animator.CurrentClip.name == destroyedAnim)
            {
                animator.Stop();
            }
        }

        // An empDisable at Time.time 100 with disableTime 30 leads to enable on the first frame
        // after time 130.
        if (disabled &&
        Time.time - timeDisabled > disableTime)
        {
            enable();
        }
    }

    /// <summary>
    /// Every 0.8 to 1.2 seconds, refreshes lit nodes for lights at intensity 0.8 or more, and
    /// refreshes the pathfinding graph while the rigidbody is awake.
    /// </summary>
    IEnumerator waitToUpdateWhenMoved()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.8f,1.2f));
            if (isLight && itemLight != null && itemLight.light != null && itemLight.light.lightIntensity >= 0.8f)
            {
                updateLitNodes();
            }

            if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().IsSleeping())
            {
                updateGraph();
            }
            
        }
    }

    void updateLitNodes()
    {
        if (isLight)
        {
        }
    }

    /// <summary>
    /// On the first open of an item that takes time to disarm, the player disarms first; disarm
    /// then sets searched and calls this again, which opens the inventory.
    /// </summary>
    public void openInventory()
    {
        if (!destroyToAccessInventory || (destroyToAccessInventory && destroyed))
        {
            if (disarmTime > 0f && !searched) { 
                Core.Player.doDisarm(this);
            } else { 
                Core.Player.initiateOpenCloseInventory(inventory);
                searched = true;
                AudioController.Play("open_drawer");
                Core.Player.deselectObject(false);
            }
        }
    }

    /// <summary>
    /// Handlers are tried in order: examine, lock, padlock, construction, switch, inventory, time
    /// skip, experience machine, journal note, pickup, disarm, drag and death drop. Most return
    /// after acting. The feeder and InteractiveItem handlers do not return, so the checks after
    /// them still run. While the item is being dragged, a click only releases it.
    /// </summary>
    public void activate()
    {
        if (beingDragged)
        {
            dragMe();
        }
        else
        {
            Examinable examinable = GetComponent<Examinable>();
            if (examinable)
            {
                // Without an item menu on the cursor, every click examines and returns, even for
                // an item that was already examined.
                if (!examinable.examined || !Core.Player.cursor.hasItemMenu) {
                    examinable.examine();
                    return;
                }
            }

            Locked locked = GetComponent<Locked>();
            if (locked != null)
            {
                if (locked.locked)
                {
                    Core.Player.tryToOpenLockedObject();
                    Core.sendTriggerInfo(gameObject, EventTrigger.Type.onTryToOpenLocked);
                    return;
                }
            }

            Padlock padlock = GetComponent<Padlock>();

            if (padlock)
            {
                Core.Player.itemInteractingWith = padlock.transform;
                padlock.activate();
                return;
            }

            if (constructible)
            {
                Core.ConstructionMenu.initialize(transform);
                return;
            }

            // onActivate is sent only when the examine, lock, padlock and construction cases did
            // not return.
            Core.sendTriggerInfo(gameObject, EventTrigger.Type.onActivate);

            if (switchable)
            {
                switchMe();
                return;
            }

            Trigger trigger = GetComponent<Trigger>();

            // Containers with a disarmable trigger skip this, so the click reaches attemptToDisarm
            // further down.
            if (hasInventory && !isDroppedItem && ((trigger == null) || (trigger != null && !trigger.canDisarm)))
            {
                openInventory();
                return;
            }

            TimeSkip timeSkipper = GetComponent<TimeSkip>();

            if (timeSkipper != null) {
                // On a hard night the message is shown without returning, so the handlers below
                // still get the click.
                if (Core.Controller.isHardNight)
                {
                    Core.Player.displayMessage(Language.Get("Playermsg_cantSkipHardNight", "UI"));
                }
                else {
                    Core.Controller.useTimeSkip();
                    return;
                }
            }

            ExperienceMachine expMachine = GetComponent<ExperienceMachine>();

            if (expMachine != null) {
                // Blocks only when it is both a hard night and not day; in every other case the
                // leveling menu opens.
                if (Core.Controller.isHardNight && !Core.isDay()) { 
                    Core.Player.displayMessage(Language.Get("Playermsg_cantCookAtNight", "UI"));
                    return;
                } else
                {
                    Core.Player.setExperienceMachine(expMachine);
                    Core.UI.LevelingMenu.show();
                    return;
                }
            }

            Feeder feeder = GetComponent<Feeder>();
            if (feeder != null)
            {
                feeder.onClick();
            }

            InteractiveItem iItem = GetComponent<InteractiveItem>();

            if (iItem != null)
            {
                iItem.open();
            }

            JournalNoteReference jNote = GetComponent<JournalNoteReference>();

            if (jNote != null) {
                jNote.pickup();
                if (!jNote.dontDestroy)
                {
                    Destroy(gameObject);
                }
                return;
            }

            if (isDroppedItem)
            {
                if (inventory != null && inventory.slots.Count > 0 && !InvItemClass.isNull(inventory.slots[0].invItem))
                {
                    // The object is removed only when every unit in slot 0 moved to the player;
                    // otherwise the pickup stays in the world.
                    if (inventory.slots[0].transferItemAllToPlayer())
                    {
                        Core.Crafting.refreshRecipes();
                        Destroy(gameObject);
                        Core.Player.deselectObject(false);
                    }
                }
                return;
            }
            else if (trigger != null && trigger.canDisarm)
            {
                attemptToDisarm();
                return;
            }
            else if (draggable && !isLight && !hasInventory)
            {
                dragMe();
                return;
            }

            // Reached only when no earlier handler returned: the object grants its experience and
            // is removed.
            DeathDrop deathDrop = GetComponent<DeathDrop>();
            if (deathDrop != null)
            {
                Core.Player.gainExp(deathDrop.expAmount);
                Destroy(gameObject);
            }
        }
    }

    public void dragMe()
    {
        if (beingDragged)
        {
            stopDragging();
        }
        else
        {
            startDragging();
        }
    }

    /// <summary>
    /// The check coroutine starts before the range test, so a failed attempt lets it end after one
    /// second because beingDragged stays false. The item must be among the layer 14 or 16 colliders
    /// within 50 units of the player. A HingeJoint with limits then ties it to the player's
    /// rigidbody, and beingDragged is set before the player is told.
    /// </summary>
    public void startDragging()
    {
        StartCoroutine(waitToCheckWhileDragging());

        Collider[] cols = Physics.OverlapSphere(Core.Player._transform.position, 50f, (1 << 14) | (1 << 16));

        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i].transform == transform)
            {
                var hinge = gameObject.AddComponent<HingeJoint>();
                hinge.connectedBody = Core.Player.GetComponent<Rigidbody>();
                hinge.useLimits = true;
                hinge.enablePreprocessing = false;

                beingDragged = true;
                Core.Player.startDragging(this);
                return;
            }
        }
        Core.Player.displayMessage(Language.Get("Playermsg_tooFar", "UI"));
    }

    /// <summary>
    /// Requests made while the player is starting or ending a drag are ignored. Otherwise the hinge
    /// added by startDragging is removed.
    /// </summary>
    public void stopDragging()
    {
        if (!Core.Player.startingDragging && !Core.Player.endingDragging)
        {
            beingDragged = false;
            Core.Player.stopDragging();
            Destroy(GetComponent<HingeJoint>());
        }
    }

    /// <summary>
    /// Triggers set to fire on a disarm attempt fire at once against the player's collider. Any
    /// other item goes to the player's disarm routine.
    /// </summary>
    void attemptToDisarm()
    {
        Trigger trigger = GetComponent<Trigger>();
        if (trigger != null)
        {
            if (trigger.triggerOnDisarmAttempt) {
                trigger.checkCollision(Core.Player.GetComponent<Collider>());
                return;
            }
        }

        Core.Player.attemptToDisarm(this);
    }

    /// <summary>
    /// this != null uses Unity's overloaded check, which is false after Destroy. A disarmable
    /// trigger gives invItemAmount of invItem only if adding them returns non-null; it then either
    /// stays triggered or is destroyed. If adding fails, nothing changes. A plain container is
    /// marked searched so openInventory opens it directly.
    /// </summary>
    public void disarm()
    {
        if (this != null && gameObject != null)
        {
            Trigger trigger = GetComponent<Trigger>();
            if (trigger != null && trigger.canDisarm)
            {
                if (Core.Inventory.addItemTypeToPlayer(invItem.type, invItemAmount) != null)
                {
                    Core.UI.journal.showJournalInfoPopup("InvItem", invItem.type);
                    switchTriggerState();
                }
            }
            else if (inventory != null)
            {
                searched = true;
                openInventory();
            }

        }
    }

    /// <summary>
    /// Applies the same trigger change as a successful disarm, but gives no item.
    /// </summary>
    public void failDisarm()
    {
        if (this != null)
        {
            switchTriggerState();
        }
    }

    void switchTriggerState()
    {
        Trigger trigger = GetComponent<Trigger>();

        if (trigger)
        {
            if (trigger.staysAfterDisarming)
            {
                trigger.switchToTriggered();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void switchMe()
    {
        if (sounds != null){
            sounds.playSwitch();
        }

        if (isOn)
        {
            turnOff();
        }
        else
        {
            turnOn();
        }
    }

    /// <summary>
    /// Leaves isOn unchanged, so restorePower can bring a lit light back to full intensity.
    /// </summary>
    public void powerDown()
    {
        hasPower = false;

        ActionWhenTurnedOn actionWhenTurnedOn = GetComponent<ActionWhenTurnedOn>();
        if (actionWhenTurnedOn) {
            actionWhenTurnedOn.turnedOn = false;
        }

        if (isLight && isOn  && itemLight != null)
        {
            itemLight.startPoweringDown();
        }
    }

    public void restorePower()
    {
        hasPower = true;
        if (isLight && isOn && itemLight != null)
        {
            setPowerIntensity(1.0f);
            itemLight.powerUp();
        }
    }

    /// <summary>
    /// onTurnOn is sent even when the generator check returns early. An empty generator that the
    /// player has selected talks through its NPC and stays off. A disabled item still ends with
    /// isOn true but keeps its light object off, so enable can call this again later. Flicker runs
    /// only when switching from off to on.
    /// </summary>
    public void turnOn()
    {
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onTurnOn);

        Generator generator = GetComponent<Generator>();

        if (generator != null) {
            if (generator.fuel <= 0 && Core.Player.selectedObject == transform) {
                NPC npc = GetComponent<NPC>();
                if (npc)
                {
                    npc.talkTo();
                }
                return;
            }

            if (!disabled)
            {
                generator.turnOn();
            }
        }

        ActionWhenTurnedOn actionWhenTurnedOn = GetComponent<ActionWhenTurnedOn>();
        if (actionWhenTurnedOn) {
            actionWhenTurnedOn.turnedOn = true;
        }

        if (itemLight != null && itemLight.light != null && itemLight.light.gameObject != null)
        {
            if (hasPower && !disabled)
            {
                itemLight.light.gameObject.SetActive(true);
            }
            itemLight.setFlareRotation();
            if (!isOn)
            {
                itemLight.turnOnFlicker();
            }
            Core.Controller.StartCoroutine(Core.Controller.updateLogicLights());
        }

        isOn = true;
        if (sounds != null){
            sounds.playStart();
        }
        switchParticles(true);
        if (animator != null)
        {
            animator.Play();
        }
    }

    /// <summary>
    /// Does nothing when already off. The stop sound plays only while the item has power, and a
    /// selected item is selected again after the change.
    /// </summary>
    public void turnOff()
    {
        if (isOn)
        {
            Core.sendTriggerInfo(gameObject, EventTrigger.Type.onTurnOff);
            if (isLight && itemLight.light != null)
            {
                itemLight.light.gameObject.SetActive(false);
                if (itemLight.poweringDown) {
                    itemLight.powerDown();
                }
                Core.Controller.StartCoroutine(Core.Controller.updateLogicLights());
            }
            isOn = false;

            ActionWhenTurnedOn actionWhenTurnedOn = GetComponent<ActionWhenTurnedOn>();
            if (actionWhenTurnedOn) {
                actionWhenTurnedOn.turnedOn = false;
            }

            if (hasPower && sounds != null){
                sounds.playStop(0);
            }
            switchParticles(false);
            if (GetComponent<Generator>())
            {
                GetComponent<Generator>().turnOff();
            }

            if (animator != null)
            {
                animator.Stop();
            }

            if (Core.Player.selectedObject != null && Core.Player.selectedObject == transform)
            {
                Core.Player.selectObject(transform, true);
            }
        }
    }

    /// <summary>
    /// Null entries in the list are skipped.
    /// </summary>
    public void switchParticles(bool destSwitch)
    {
        if (particlesWhileOn != null && particlesWhileOn.Count > 0)
        {
            for (int i = 0; i < particlesWhileOn.Count; i++)
            {
                if (particlesWhileOn[i] != null)
                {
                    if (destSwitch)
                    {
                        particlesWhileOn[i].Play();
                    }
                    else
                    {
                        particlesWhileOn[i].Stop();
                    }
                }
            }
        }
    }

    public void getHit(int damage)
    {
        // Health can drop below zero, and any value of 0 or less destroys the item. die() does
        // nothing for an item that is already destroyed.
        health -= damage;
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onGetAttacked);

        if (health <= 0)
        {
            die();
        }
        else
        {
            // Only surviving hits play hitSound and spawn hit particles at decal height; the
            // killing hit uses die's sound and particles instead.
            AudioController.Play(hitSound, transform.position);
            if (hitParticlePrefab != string.Empty)
            {
                Core.AddPooledPrefab(hitParticlePrefab, Core.getYPos(transform.position, PosType.decal1), Quaternion.Euler(90, 0, 0));
            }
        }

        // Refreshes the enemy health bar only when it is already showing this object.
        if (Core.UI.enemyHealthBar.currentObj == gameObject)
        { 
            Core.UI.enemyHealthBar.show(gameObject);
        }
    }

    /// <summary>
    /// destroyed is set before any effect, so repeated calls return early. Unity carries out
    /// Destroy after the current update, so stopping the sounds below still runs.
    /// </summary>
    public void die()
    {
        if (destroyed)
        {
            return;
        }
        destroyed = true;
        AudioController.Play(destroySound, transform.position); 
        if (destroyParticlePrefab != string.Empty)
        {
            Core.AddPooledPrefab(destroyParticlePrefab, Core.getYPos(transform.position, PosType.decal1), Quaternion.Euler(90, 0, 0));
        }
        setDeathState();
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onDeath);
        if (removeOnDestroy)
        {
            Destroy(gameObject);
        }

        if (sounds != null)
        { 
            sounds.stopImmediately();
        }
    }

   

    /// <summary>
    /// Removes AnimationPlay before starting destroyedAnim; Update later stops that clip on its
    /// last frame. The animator is removed after the clip starts when removeAnimatorOnDestroy is
    /// set.
    /// </summary>
    public void setDeathState()
    {
        if (destroyedSprite != null && destroyedSprite != String.Empty)
        {
            sprite.SetSprite(destroyedSprite);
        }
        if (destroyedAnim != null && destroyedAnim != String.Empty)
        {
            Destroy(GetComponent<AnimationPlay>());
            animator.Play(destroyedAnim);
        }
        if (removeAnimatorOnDestroy)
        {
            Destroy(animator);
        }
    }

    /// <summary>
    /// The guard drops events that arrive after this component was destroyed. A frame whose
    /// eventInt is 997 names the next clip in eventInfo, and that clip plays.
    /// </summary>
    protected  void animationTriggerListener(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frameNum)
    {
        if (transform == null || this == null) return;

        if (clip.GetFrame(frameNum).eventInt == 997)
        {
            animator.Play(clip.GetFrame(frameNum).eventInfo);
            return;
        }
    }

    /// <summary>
    /// Unlike powerDown, switches the light object off at once and leaves ActionWhenTurnedOn and
    /// isOn as they are.
    /// </summary>
    public void cutPower()
    {
        hasPower = false;
        if (itemLight != null && itemLight.light != null && itemLight.light.gameObject != null)
        { 
            itemLight.light.gameObject.SetActive(false);
        }
    }

    public void setPowerIntensity(float intensity)
    {
        powerIntensity = intensity;
        if (isLight) { 
            itemLight.destLightIntensity = powerIntensity;
        }
    }

    /// <summary>
    /// Lights and sounds are cut only on the first call while on. Lights get a sparks effect
    /// parented to this object on every call. Each call restarts the 30 second timer: calls at
    /// times 100 and 120 re-enable after 150.
    /// </summary>
    public void empDisable()
    {
        if (isOn && !disabled)
        {
            if (isLight)
            {
                itemLight.light.gameObject.SetActive(false);
            }

            if (sounds != null)
            { 
                sounds.stopImmediately();
            }
        }

        if (isLight)
        { 
            Core.AddPrefab("FX/SparksLoop", Vector3.zero, Quaternion.Euler(90,0,0), gameObject);
        }
        disabled = true;
        disableTime = 30;
        timeDisabled = Time.time;
    }

    /// <summary>
    /// Turning on again brings back the light and generator that empDisable switched off.
    /// </summary>
    public void enable()
    {
        disabled = false;
        if (isOn)
        {
            turnOn();
        }
    }

    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Holds a snapshot of the item's saved fields plus optional sub-states of sibling components.
    /// </summary>
    public class SaveState
    {
        public int health;
        public bool isOn;
        public bool hasPower;
        public bool destroyed;
        public bool searched;
        public bool disabled;
        public bool examined;
        public float lureHealth;
        public Feeder.SaveState feeder;
        public Selectable.SaveState selectableS;
        public ActionWhenTurnedOn.SaveState actionS;

        public SaveState()
        {

        }

        /// <summary>
        /// Sub-states are taken only for components present. The Selectable state is taken only
        /// when it reports it needs saving, and lureHealth only when the item is a lure.
        /// </summary>
        public SaveState(Item item)
        {
            health = item.health;
            isOn = item.isOn;
            destroyed = item.destroyed;
            searched = item.searched;
            disabled = item.disabled;
            hasPower = item.hasPower;

            Examinable examinable = item.GetComponent<Examinable>();
            if (examinable != null)
            {
                examined = examinable.examined;
            }

            Selectable selectable = item.GetComponent<Selectable>();
            if (selectable != null)
            {
                if (selectable.needToSave())
                {
                    selectableS = new Selectable.SaveState(selectable);
                }
            }

            ActionWhenTurnedOn actionWhenTurnedOn = item.GetComponent<ActionWhenTurnedOn>();
            if (actionWhenTurnedOn != null)
            {
                actionS = new ActionWhenTurnedOn.SaveState(actionWhenTurnedOn);
            }

            if (item.isLure)
            {
                Lure lure = item.GetComponent<Lure>();
                lureHealth = lure.health;
            }

            Feeder feeder = item.GetComponent<Feeder>();
            if (feeder != null) {
                this.feeder = new Feeder.SaveState(feeder);
            }
        }

        /// <summary>
        /// Only sets fields; the lit and destroyed visuals come from init, which reads isOn,
        /// hasPower and destroyed.
        /// </summary>
        public void loadValues(Item item)
        {
            item.health = health;
            item.isOn = isOn;
            item.destroyed = destroyed;
            item.searched = searched;
            item.disabled = disabled;
            item.hasPower = hasPower;

            Examinable examinable = item.GetComponent<Examinable>();
            if (examinable != null)
            {
                examinable.examined = examined;
            }

            Feeder feeder = item.GetComponent<Feeder>();
            if (feeder != null) {
                this.feeder.loadValues(feeder);
            }

            // Each sub-state is restored only when it was saved and the matching component still
            // exists.
            if (selectableS != null)
            {
                Selectable selectable = item.GetComponent<Selectable>();
                if (selectable != null)
                {
                    selectableS.loadValues(selectable);
                }
            }

            if (actionS != null)
            {
                ActionWhenTurnedOn actionWhenTurnedOn = item.GetComponent<ActionWhenTurnedOn>();
                if (actionWhenTurnedOn != null)
                {
                    actionS.loadValues(actionWhenTurnedOn);
                }
            }
        }
    }
}
