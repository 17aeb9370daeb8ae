/*
 * An item definition component holding the static properties of an inventory item: category,
 * combat, aiming, firing, durability, light and sound settings. initializeBase fills in default
 * sound names, the animation library and the broken-item text. initialize rebuilds the lookup by
 * name for the emitter positions. Other code reads these fields; for example, InputScript checks
 * repairable, maxDurability, examinable and useable when running item menu actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InvItem : MonoBehaviour
{
	public enum Sex
	{
		male = 0,
		female = 100,
	}

	/// <summary>
	/// Unity stores enum fields as their integer values, so these explicit numbers, not the
	/// declaration order, are what serialized data depends on. By value, random (50) sorts above
	/// veryGood (40).
	/// </summary>
	public enum ModifierQuality
	{
		none = 0,
		random = 50,
		veryBad = 10,
		bad = 20,
		good = 30,
		veryGood = 40,
	}

	public enum Category
	{
		junk = 0,
		meleeWeapon = 100,
		firearm = 200,
		ammo = 250,
		mutated = 300,
		consumable = 400,
		artifact = 500,
		material = 600,
		item = 700,
		weird = 800,
	}

	/// <summary>
	/// Chooses between reloading a whole magazine and reloading one round at a time.
	/// </summary>
	public enum AmmoReloadType
	{
		magazine = 0,
		single = 100,
	}

	public enum FireMode
	{
		semiAuto = 0,
		burst = 100,
		fullAuto = 200,
		oneShot = 300,
	}

	public InvItem.Sex sex;
	public InvItem.ModifierQuality modifierQuality;
	public string iconType;
	public string type;
	public string aniLibrary;
	public int value;
	public int recipeValue;
	public bool stackable;
	public int maxAmount;
	public bool canBePlaced;
	public UnityEngine.Object item;
    public bool givesSkillSlot;
    public int addSlotAmount;
    public bool addsHotbarSlot;
    public bool addsInventorySlot;
    public bool isExpItem;
    public int expValue;
    public bool isArmor;
    public float armorValue;
    public bool takesDamageOnPlayerHit;
    /// <summary>
    /// An item can belong to several categories at once.
    /// </summary>
    public List<InvItem.Category> categories = new List<InvItem.Category>();
    public List<string> locations = new List<string>();
    public bool examinable;
    public bool useable;
    public string useableText;
    public string useableIcon;
    public List<InvItemEffect> effects;
    public UnityEngine.Object lightEmitter;
    public EmitterPositions emitterPositions;
    public bool isNaturalLight;
    public InvItem rottenItem;
    public bool rotten;
    public bool hasAmmo;
    public bool isMelee;
    public UnityEngine.Object meleeSensor;
    public UnityEngine.Object meleeSensorSpecial;
    public float staminaAttackDrain;
    public float staminaSpecialAttackDrain;
    public int canAttackFrame;
    public int weakAttackAimFrame;
    public int weakAttackStartFrame;
    public bool canBeAimed;
    public float maxAim;
    public float minAim;
    public float handling;
    public float rotationPenalty;
    public float zoom;
    public bool canResumeAim;
    public bool spillsLiquid;
    public bool aimDontSlow;
    public bool canCutInHalf;
    public bool isFirearm;
    public UnityEngine.Object muzzlePrefab;
    public UnityEngine.Object muzzleParticles;
    public InvItem.FireMode fireMode;
    public float recoilAmount;
    public int clipSize;
    public int projectileAmount;
    public int burstAmount;
    public float fireRate;
    public float aimFOV;
    public string ammoType;
    public InvItem.AmmoReloadType ammoReloadType;
    public bool isThrowable;
    public int damage;
    public int damageDurabilityDrain;
    public int barricadeDamage;
    public int barricadeDamageDurabilityDrain;
    public int specialDamage;
    public int specialDamageDurabilityDrain;
    public int specialBarricadeDamage;
    public int specialBarricadeDamageDurabilityDrain;
    public bool needsToBeOnHotbar;
    public bool isRepairKit;
    public bool isFlashlight;
    public bool protectsFromShadows;
    public float flashlightStrength;
    public bool canBeReloaded;
    public bool hasDurability;
    /// <summary>
    /// InputScript allows a repair only while an item's durability is below this value.
    /// </summary>
    public float maxDurability;
    public bool repairable;
    public float durabilityDrain;
    public float durabilityRegeneration;
    public float lightRadius;
    public string onBrokenText;
    public string destroySound;
    public string attackSound;
    public string attack2Sound;
    public string emptyClipSound;
    public string reloadSound;
    public string getSound;
    public string hideSound;
    public string aimSound;
    public string aimReturnSound;
    public string activateSound;
    public string deactivateSound;
    public bool regeneratesWhenInactive;
    public bool nightVision;
    public bool isMap;
    public float attackSoundRange;
    public int aimFinishedFrame;
    public UnityEngine.Vector3 muzzleOffset;

    /// <summary>
    /// Each sound name that is empty becomes the item type plus a suffix; for example, the type
    /// "axe" gives "axe_attack_1" and "axe_reload". These checks compare with string.Empty, so a
    /// null sound name stays null. The aniLibrary check is the only one that also handles null.
    /// </summary>
    public void initializeBase()
    {
        if (this.attackSound == string.Empty)
            this.attackSound = this.type + "_attack_1";
        if (this.attack2Sound == string.Empty)
            this.attack2Sound = this.type + "_attack_2";
        if (this.emptyClipSound == string.Empty)
            this.emptyClipSound = this.type + "_empty";
        if (this.reloadSound == string.Empty)
            this.reloadSound = this.type + "_reload";
        if (this.getSound == string.Empty)
            this.getSound = this.type + "_get";
        if (this.hideSound == string.Empty)
            this.hideSound = this.type + "_hide";
        if (this.aimSound == string.Empty)
            this.aimSound = this.type + "_aim";
        if (this.aimReturnSound == string.Empty)
            this.aimReturnSound = this.type + "_aimReturn";
        if (this.activateSound == string.Empty)
            this.activateSound = this.type + "_activate";
        if (this.deactivateSound == string.Empty)
            this.deactivateSound = this.type + "_deactivate";
        // An item with no type always uses PlayerNoneAnims, even if aniLibrary was set.
        if (this.type == string.Empty)
            this.aniLibrary = "PlayerNoneAnims";
        if (this.aniLibrary == string.Empty || this.aniLibrary == null)
            this.aniLibrary = "PlayerNoneAnims";
        if (this.onBrokenText == string.Empty)
            this.onBrokenText = "Playermsg_brokeItem";
    }

    /// <summary>
    /// Clearing first makes it safe to call again. Each non-null group's type string must be
    /// unique, because Dictionary.Add throws on a repeated key.
    /// </summary>
    public void initialize()
    {
        if (emitterPositions != null)
        {
            emitterPositions.typesDict.Clear();
            for (int i = 0; i < emitterPositions.types.Count; i++)
            {
                if (emitterPositions.types[i] != null)
                {
                    emitterPositions.typesDict.Add(emitterPositions.types[i].type, emitterPositions.types[i]);
                }
            }
        }
    }
}
