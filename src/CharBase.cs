/*
 * Holds the state and helpers shared by characters: health and stamina, stat modifiers, ground and
 * area-effect detection, and damage-over-time effects for gas, poison, bleeding and hunger. Each
 * damage effect sets a flag or state and schedules a tick method through startRoutine. The tick
 * deals damage through getHit and schedules itself again while its condition holds, so clearing
 * the flag or state ends the loop at its next tick. Also included are immobilisation via Rigidbody
 * constraints, pooled attachments and messages, and window-jump direction and clearance checks
 * against jumpable objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public partial class CharBase : MonoBehaviourExt 
{
    public CharacterType type;
    public bool isActive;

    public bool invisible;
	public float Health;
    public float maxHealth;
    public float stamina;
    public float maxStamina;
    public bool alive = true;
    [HideInInspector]
    public float speedModifier = 1f;
    [HideInInspector]
    public float strengthModifier = 1f;
    [HideInInspector]
    public float enduranceModifier = 1f;
    [HideInInspector]
    public float aimModifier = 1f;
    [HideInInspector]
    public float FOVeffectModifier = 1f;
    [HideInInspector]
    public float FOVskillModifier = 1f;

    public Faction faction;

    public bool ignoreMe;

    public bool isInside;
    protected RaycastHit hit;


    public Ground ground;

    public GroundType groundType;
    public AreaEffect currentAreaEffect;

    [HideInInspector]
    public bool immobilised;

    public CharacterEffects effects;

    // FX
    public Object burnPrefab;

    [HideInInspector]
    public float armorModifier;

    //REGEN
    public float healthRegenValue;
    public float currentHealthRegenValue;
    [HideInInspector]
    public float healthRegenInterval;
    [HideInInspector]
    public float currentHealthRegenInterval;

    /// <summary>
    /// Seconds between bleed ticks; startBleeding leaves it unchanged, unlike poisonInterval, which
    /// startPoison overwrites.
    /// </summary>
    protected float bleedInterval = .1f;
    protected float bleedValue;
    public bool bleeding;


    public bool poisoned;
    protected float poisonInterval = .5f;
    protected float poisonValue;

    [HideInInspector]
    public bool inBearTrap;
    [HideInInspector]
    public bool startingInBearTrap;
    [HideInInspector]
    public bool endingInBearTrap;

    public bool poisonImmunity;
    /// <summary>
    /// Fraction of each poison tick that is ignored. A value of 1 reduces every tick to zero
    /// damage.
    /// </summary>
    public float poisonResistance;

    public bool gasImmunity;

    [HideInInspector]
    public RigidbodyConstraints normalConstraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
    /// <summary>
    /// Unlike normalConstraints, this also freezes X and Z position, so an immobilised body cannot
    /// be pushed across the ground.
    /// </summary>
    protected RigidbodyConstraints freezeConstraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;


    public List<GameObject> attachedGameObjects;

    [SerializeField]
    protected GameObject touchedJumpableObject;
    public Vector3 jumpingThroughWindowRotation;
    public bool wantToJumpThroughWindow;

    /// <summary>
    /// Writing through this property refreshes the health bar; writing the Health field directly
    /// does not.
    /// </summary>
    public float health
    {
        get
        {
            return Health;
        }
        set
        {
            Health = value;
            updateHealthBar();
        }
    }

    private List<GraphNode> affectedNodes = new List<GraphNode>();		

    public virtual void Start()
    {

    }

    public virtual void OnDestroy()
    {

    }

    void setGround(Ground _ground)
    {
        ground = _ground;
    }


    /// <summary>
    /// Casts down from 300 units above the character against layer 1 for ground, then from 2000
    /// above against layer 12 for area effects.
    /// </summary>
    public void checkGround()
    {	
        if (Physics.Raycast(transform.position + new Vector3(0, 300, 0), new Vector3(0, -1, 0), out hit, 1000.0F, 1 << 1))
        {
            Ground newGround = hit.collider.GetComponent<Ground>();

            // If the hit collider has no Ground component, newGround is null and ground becomes
            // null. The else branch below then clears isInside but keeps the previous groundType,
            // which is reset to grass only when nothing is hit.
            if (!ground || ground != newGround)
            {
                setGround(newGround);
            }

            if (ground)
            {
                isInside = ground.isInside;
                groundType = ground.groundType;
            }
            else
            {
                ground = null;
                isInside = false;
            }
        }
        else
        {				
            ground = null;
            isInside = false;
            groundType = GroundType.grass;
        }
        //Area Effects
        if (Physics.Raycast(transform.position + new Vector3(0, 2000f, 0), new Vector3(0, -1, 0), out hit, 2000f, 1 << 12))
        {

            AreaEffect newAreaEffect = hit.transform.GetComponent<AreaEffect>();
            if (newAreaEffect != null)
            {
                if (currentAreaEffect != null)
                {
                    // Moving straight from one area effect into another only removes the old one
                    // on this call. currentAreaEffect is then null, so the next call activates the
                    // new one.
                    if (newAreaEffect != currentAreaEffect)
                    {
                        removeAreaEffect();
                    }
                }
                else
                {						
                    currentAreaEffect = newAreaEffect;
                    effects.activate(newAreaEffect.type, 0, newAreaEffect.modifier, newAreaEffect.interval, 0);
                }
            }
        }
        else
        {
            removeAreaEffect();
        }
    }

    void removeAreaEffect()
    {		
        if(currentAreaEffect != null)
        {	
            effects.deleteThisTypeOfEffect(currentAreaEffect.type);
            currentAreaEffect = null;
        }
    }

    protected virtual void updateHealthBar()
    {

    }

    /// <summary>
    /// The poison overlay is shown only for the player and only without gas immunity. The gas tick
    /// loop starts whenever an area effect is present.
    /// </summary>
    public void startGas()
    {
        if (!gasImmunity)
        {
            if (Core.Player != null && this == Core.Player)
            {
                if(Core.UI != null)
                    Core.UI.startPoisonOverlay();
            }
        }
        if(currentAreaEffect != null)		
            startRoutine(waitToGas, currentAreaEffect.interval, false);
    }

    protected void waitToGas()
    {
        // The loop runs while the current area effect is gas. Immunity skips the damage but not
        // the rescheduling.
        if (currentAreaEffect != null && currentAreaEffect.type == CharacterEffectType.gas)
        {
            if (!gasImmunity)
            {
                getHit(currentAreaEffect.modifier, null, false, false, false, false, false);
            }
            startRoutine(waitToGas, currentAreaEffect.interval, false);
        }
    }

    public void startPoison(float strength, float interval)
    {
        // A second call while already poisoned is ignored, so it neither stacks nor changes the
        // strength or interval.
        if (!poisoned && !poisonImmunity)
        {
            poisonInterval = interval;

            poisoned = true;

            poisonValue = strength;
            startRoutine(waitToPoison, poisonInterval, false);

            //Mainly for player
            if (GetComponent<Player>())
            {
                Core.UI.startPoisonOverlay();
                Core.UI.startTweeningHealthBar();
            }
        }
    }

    protected void waitToPoison()
    {
        if (poisoned)
        {
            // With strength 10 and resistance 0.3 a tick deals 10 minus 3, so 7 damage.
            getHit(poisonValue - poisonValue * poisonResistance, null, false, false, false, false, false);
            startRoutine(waitToPoison, poisonInterval, false);
        }
    }

    public void waitToHungerDamage()
    {

        // The condition reads the player's hunger flag, not this character's, and the loop stops
        // at the first tick where that flag is false.
        if(Core.Player.hungry)
        {
            getHit(1, null, false, false, false, false, false);
            startRoutine(waitToHungerDamage, 0.2f, false);
        }
    }

    /// <summary>
    /// Clearing the flag makes the next waitToPoison tick neither deal damage nor reschedule.
    /// </summary>
    public void stopPoison()
    {
        poisoned = false;

        poisonValue = 0;
    }

    public void startBleeding(float strength)
    {
        if (!bleeding)
        {
            bleeding = true;

            bleedValue = strength;
            startRoutine(waitToBleed, bleedInterval, false);
            
            //Mainly for player
            if (GetComponent<Player>())
            {
                Core.UI.startTweeningHealthBar();
            }
        }
    }

    protected void waitToBleed()
    {
        if (bleeding)
        {
            getHit(bleedValue, null, false, false, false, false, false);
            Core.AddPooledPrefab("FX", "BleedSplat", new Vector3(transform.position.x, -5f, transform.position.z), Quaternion.Euler(90,Core.getRandomHalfRotation(),0));
            startRoutine(waitToBleed, bleedInterval, false);
        }
    }


    /// <summary>
    /// Both getHit overloads are empty at this level, so the damage ticks above have no effect
    /// unless a derived class overrides the seven-argument one.
    /// </summary>
    public virtual void getHit(float damage)
    {

    }


    public virtual void getHit(float damage, Transform attackerTransform, bool CanCutInHalf, bool byPlayer, bool canInterrupt, bool normalHit = true, bool showRedScreen = false)
    {

    }

    public void stopBleeding()
    {
        StopCoroutine("waitToBleed");
        // Clearing the flag ends the waitToBleed loop at its next tick.
        bleeding = false;
        bleedValue = 0;
    }

    public void immobilise()
    {
        immobilised = true;

        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().constraints = freezeConstraints;
        }

        //If in bear Trap
        Player player = GetComponent<Player>();
        // For the player caught in a bear trap, this swaps in an empty animation set and flags an
        // action in progress, cancelling any hit reaction.
        if (player != null && inBearTrap)
        {
            player.switchAniLibrary("PlayerNoneAnims");

            player.performingAction = true;
            player.gettingHit = false;
        }
    }


    public void stopImmobilise()
    {
        immobilised = false;

        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().constraints = normalConstraints;
        }
        if (inBearTrap)
        {
            // Marks the trap release for later handling while inBearTrap itself stays set.
            endingInBearTrap = true;
        }
    }
    public void removeAttachedGameObjects()
    {
        // Non-null entries are returned to the pool, and the whole list, nulls included, is
        // emptied afterwards.
        for (int i = attachedGameObjects.Count - 1; i >= 0; i--)
        {
            if (attachedGameObjects[i] != null)
                Core.RemovePooledPrefab(attachedGameObjects[i].transform);
        }
        attachedGameObjects.Clear();
    }

    protected void switchJumpableObjectsCollision(bool ignoreCollision)
    {
        // Ignoring collision covers a radius of 500. Turning it back on covers 1000, so every
        // jumpable object ignored before is restored.
        int range = 1000;

        if (ignoreCollision)
        {
            range = 500;
        }
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, range, 1 << 14);
        int i = 0;
        while (i < hitColliders.Length)
        {
            if (hitColliders[i].CompareTag("Jumpable"))
            {

                Physics.IgnoreCollision(GetComponent<Collider>(), hitColliders[i], ignoreCollision);
            }
            i++;
        }
    }

    public void removeDisplayingMessages()
    {
        // Iterating backwards lets RemoveAt drop entries without skipping the one that shifts into
        // the freed index.
        for (int i = attachedGameObjects.Count - 1; i >= 0; i--)
        {
            CharacterMessage charMessage = attachedGameObjects[i] != null ? attachedGameObjects[i].GetComponent<CharacterMessage>() : null;

            if (charMessage)
            {
                attachedGameObjects.RemoveAt(i);
                Core.RemovePooledPrefab(charMessage.transform);
            }
        }
    }


    public virtual CharacterMessage displayMessage(string message)
    {
        return Core.displayMessage(message, this.transform, 1);
    }

    protected void getJumpRotation()
    {
        if (touchedJumpableObject != null)
        {
            float jumpableRotation = touchedJumpableObject.transform.rotation.eulerAngles.y;
            // A window rotated within one degree of 90 or 270 faces along X, so the jump turns to
            // 90 or -90 by which side it is on; any other rotation jumps along Z at 0 or 180. If
            // the positions are equal on the tested axis, the previous rotation is kept.
            if ((jumpableRotation > 89 && jumpableRotation < 91) || (jumpableRotation > 269 && jumpableRotation < 271) || (jumpableRotation < -89 && jumpableRotation > -91) || (jumpableRotation < -269 && jumpableRotation > -271))
            {

                if (touchedJumpableObject.transform.position.x > transform.position.x)
                {
                    jumpingThroughWindowRotation = new Vector3(0, 90, 0);
                }
                if (touchedJumpableObject.transform.position.x < transform.position.x)
                {
                    jumpingThroughWindowRotation = new Vector3(0, -90, 0);
                }
            }
            else
            {
                if (touchedJumpableObject.transform.position.z > transform.position.z)
                {
                    jumpingThroughWindowRotation = new Vector3(0, 0, 0);
                }
                if (touchedJumpableObject.transform.position.z < transform.position.z)
                {
                    jumpingThroughWindowRotation = new Vector3(0, 180, 0);
                }
            }
        }
    }

    protected bool canJumpThroughWindow()
    {
        float capsuleRadius = GetComponent<CapsuleCollider>().radius;
        float hitDistance = 50;

        // Five parallel rays are spaced half a capsule radius apart, from minus one radius to plus
        // one radius along the character's right. Any hit within 50 units on layers 0 or 15 blocks
        // the jump.
        for (int i = 0; i < 5; i++)
        {
            Vector3 rayPos = transform.position - transform.right * capsuleRadius + transform.right * i * capsuleRadius / 2;
            Vector3 relativeRayDir = Quaternion.Euler(0, jumpingThroughWindowRotation.y - transform.rotation.eulerAngles.y, 0) * transform.up;
            // The factor of 100 only lengthens the debug line, because the raycast uses the ray's
            // normalized direction and hitDistance.
            Vector3 rayDir = relativeRayDir * 100;
            Ray ray = new Ray(rayPos, rayDir);
            Debug.DrawRay(rayPos, rayDir, Color.cyan, 0.5f);
            if (Physics.Raycast(ray, hitDistance, 1 << 0 | 1 << 15))
            {
                return false;
            }
        }

        return true;
    }


    protected void waitToUpdateGraphPenalty()
    {
        updateGraph();
    }


}
