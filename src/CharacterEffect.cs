/*
 * Applies one timed status effect to the CharBase on the same GameObject and undoes it when time
 * runs out. initialize copies the settings from an InvItemEffect, changes the character's
 * modifiers or starts the matching process, and flags the effect as positive or neutral. For the
 * player it also adds a skillbar icon. Update advances timeElapsed each frame and fills the icon
 * in proportion. Once duration is reached, it takes the effect out of
 * CharacterEffects.activeEffects and calls remove, which reverses the change, drops the icon and
 * destroys the component. A duration of zero never expires.
 */
using DG.Tweening;
using UnityEngine;

public class CharacterEffect : MonoBehaviour
{

	public CharacterEffectType type;
	
	public float startDelay;
	
	public float duration;
	
	public float modifier;
	
	public float interval;

	public float timeElapsed;
	
	public bool stopsBleeding;
	
	public bool stopsPoison;

	private CharBase character;
	
	public UIEffectIcon icon;
	
	public bool isPositive;
	
	public bool isNeutral;

	/// <summary>
	/// Must run right after the component is added, because character is only set here and remove
	/// depends on it.
	/// </summary>
	public void initialize(InvItemEffect effect)
	{
		bool cont = true;
		this.type = effect.type;
		this.startDelay = effect.startDelay;
		this.timeElapsed = effect.timeElapsed;
		this.duration = effect.duration;
		this.modifier = effect.modifier;
		this.interval = effect.interval;
		this.stopsBleeding = effect.stopsBleeding;
		this.stopsPoison = effect.stopsPoison;
		// The CharBase must sit on this same GameObject. The Player lookup that follows is null
		// for non-player characters, which then skip the player-list cleanup below.
		this.character = base.GetComponent<CharBase>();
		Player player = this.character.GetComponent<Player>();
		// The cure flags act before the effect's own type is applied, so an item that stops
		// bleeding also clears a tracked bleeding effect from the player's list.
		if (this.stopsBleeding)
		{
			this.character.stopBleeding();
			if (player != null)
			{
				player.effects.deleteThisTypeOfEffect(CharacterEffectType.bleeding);
			}
		}
		if (this.stopsPoison)
		{
			this.character.stopPoison();
			if (player != null)
			{
				player.effects.deleteThisTypeOfEffect(CharacterEffectType.poison);
			}
		}
		if (this.type == CharacterEffectType.strength)
		{
			// Strength is added rather than assigned, so several sources can stack. A modifier of
			// 1.5 adds 0.5, and remove later subtracts the same 0.5. The effect counts as positive
			// only above 1.
			this.character.strengthModifier += this.modifier - 1f;
			if (this.modifier > 1f)
			{
				this.isPositive = true;
			}
		}
		if (this.type == CharacterEffectType.itemArmor)
		{
			this.isPositive = true;
		}
		if (this.type == CharacterEffectType.nightShadows)
		{
		}
		if (this.type == CharacterEffectType.speed)
		{
			// Speed, endurance, FOV and aim overwrite the character's value outright, with 1 as
			// neutral. Armor uses 0 as neutral and counts as positive above 0.
			this.character.speedModifier = this.modifier;
			if (this.modifier > 1f)
			{
				this.isPositive = true;
			}
		}
		if (this.type == CharacterEffectType.endurance)
		{
			this.character.enduranceModifier = this.modifier;
			if (this.modifier > 1f)
			{
				this.isPositive = true;
			}
		}
		if (this.type == CharacterEffectType.armor)
		{
			this.character.armorModifier = this.modifier;
			if (this.modifier > 0f)
			{
				this.isPositive = true;
			}
		}
		if (this.type == CharacterEffectType.FOV)
		{
			this.character.FOVeffectModifier = this.modifier;
			if (this.modifier > 1f)
			{
				this.isPositive = true;
			}
		}
		if (this.type == CharacterEffectType.damage)
		{
			// Damage is dealt once, here. Setting cont to false keeps the icon from being added at
			// the end.
			cont = false;
			this.character.getHit(this.modifier, null, false, false, false, false, true);
		}
		if (this.type == CharacterEffectType.aim)
		{
			this.character.aimModifier = this.modifier;
			if (this.modifier > 1f)
			{
				this.isPositive = true;
			}
		}
		if (this.type == CharacterEffectType.thirdEye)
		{
			this.isNeutral = true;
			this.isPositive = true;
		}
		if (this.type == CharacterEffectType.thirdEyeRegen)
		{
			this.isNeutral = true;
			this.isPositive = true;
		}
		if (this.type == CharacterEffectType.heal)
		{
			this.isPositive = true;
			this.isNeutral = true;
			// The regen coroutine is restarted so it picks up the new value and interval at once.
			// remove later puts back the character's base regen value and interval.
			this.character.StopCoroutine("healthRegen");
			this.character.currentHealthRegenValue = this.modifier;
			this.character.currentHealthRegenInterval = this.interval;
			this.character.StartCoroutine("healthRegen");
		}
		if (this.type == CharacterEffectType.bleeding)
		{
			this.isPositive = false;
			this.isNeutral = true;
			this.character.startBleeding(this.modifier);
		}
		if (this.type == CharacterEffectType.poison)
		{
			this.isPositive = false;
			this.isNeutral = true;
			// With poison immunity the method returns here, so no poison starts and no icon is
			// added, even for the player.
			if (this.character.poisonImmunity)
			{
				return;
			}
			this.character.startPoison(this.modifier, this.interval);
		}
		if (this.type == CharacterEffectType.hunger)
		{
			this.isPositive = false;
			this.isNeutral = true;
			Core.Player.startHunger();
		}
		if (this.type == CharacterEffectType.preHunger)
		{
			this.isPositive = false;
			this.isNeutral = true;
			// Only one wiggle is created; if the camera already has one, it is left as is. A new
			// wiggle ramps its amplitude from 0 to 0.007 over 60 seconds.
			if (!Core.CamMain.GetComponent<PP_Wiggle>())
			{
				PP_Wiggle pp_Wiggle = Core.CamMain.gameObject.AddComponent<PP_Wiggle>();
				pp_Wiggle.amplitude = 0f;
				DOTween.To(()=> pp_Wiggle.amplitude, x=> pp_Wiggle.amplitude = x, 0.007f, 60f);
				pp_Wiggle.speed = 8f;
			}
		}
		if (this.type == CharacterEffectType.immobilise)
		{
			this.isPositive = false;
			this.isNeutral = true;
			this.character.immobilise();
			if (this.character.GetComponent<Player>() && effect.timeElapsed == 0f)
			{
				// The player is held for half the item's duration; a restored effect (timeElapsed
				// saved) already has the halved one.
				this.duration = effect.duration / 2f;
			}
		}
		if (this.type == CharacterEffectType.burn)
		{
			this.isPositive = false;
			this.isNeutral = true;
			// A second burn while one is already running does nothing. The new Burn takes this
			// effect's duration as burnTime, and its waitToGetHit coroutine is started with
			// modifier and interval.
			if (this.character.gameObject.GetComponent<Burn>() == null)
			{
				Burn burn = this.character.gameObject.AddComponent<Burn>();
				burn.burnTime = this.duration;
				base.GetComponent<Burn>().StartCoroutine(base.GetComponent<Burn>().waitToGetHit(this.modifier, this.interval));
			}
		}
		if (this.type == CharacterEffectType.protectionFromPoison)
		{
			this.isPositive = true;
			this.isNeutral = true;
			this.character.poisonImmunity = true;
		}
		if (this.type == CharacterEffectType.gas)
		{
			this.isPositive = false;
			this.isNeutral = true;
			this.character.startGas();
		}
		if (this.type == CharacterEffectType.protectionFromGas)
		{
			this.isPositive = true;
			this.isNeutral = true;
			this.character.gasImmunity = true;
		}
		// Icons are added for the player only, and never for damage.
		if (base.GetComponent<Player>() && cont)
		{
			this.icon = Core.Skillbar.addIcon(this);
		}
	}

	/// <summary>
	/// Reverses what initialize changed for each type and then destroys this component. Types not
	/// handled below, such as gas, hunger or itemArmor, change nothing on removal. Taking the
	/// effect out of CharacterEffects.activeEffects is left to the caller, as Update and
	/// deleteThisTypeOfEffect do.
	/// </summary>
	public void remove()
	{
		// Unity reports destroyed objects as null, so a call on an effect that was already
		// destroyed stops here.
		if (base.gameObject == null || this == null)
		{
			return;
		}
		// character is null if initialize never ran. In that case only the component is destroyed
		// and no icon is touched.
		if (this.character != null)
		{
			if (this.type == CharacterEffectType.strength)
			{
				this.character.strengthModifier -= this.modifier - 1f;
			}
			if (this.type == CharacterEffectType.speed)
			{
				this.character.speedModifier = 1f;
			}
			if (this.type == CharacterEffectType.endurance)
			{
				this.character.enduranceModifier = 1f;
			}
			if (this.type == CharacterEffectType.armor)
			{
				this.character.armorModifier = 0f;
			}
			if (this.type == CharacterEffectType.FOV)
			{
				this.character.FOVeffectModifier = 1f;
			}
			if (this.type == CharacterEffectType.aim)
			{
				this.character.aimModifier = 1f;
			}
			if (this.type == CharacterEffectType.heal)
			{
				this.character.currentHealthRegenValue = this.character.healthRegenValue;
				this.character.currentHealthRegenInterval = this.character.healthRegenInterval;
			}
			if (this.type == CharacterEffectType.bleeding)
			{
				this.character.stopBleeding();
			}
			if (this.type == CharacterEffectType.poison)
			{
				this.character.stopPoison();
			}
			if (this.type == CharacterEffectType.thirdEye)
			{
				Core.Player.skills.deactivateThirdEye();
			}
			if (this.type == CharacterEffectType.thirdEyeRegen)
			{
				Core.Player.skills.regenThirdEye();
			}
			if (this.type == CharacterEffectType.immobilise)
			{
				this.character.stopImmobilise();
			}
			if (this.type == CharacterEffectType.preHunger)
			{
				PP_Wiggle wiggle = Core.CamMain.GetComponent<PP_Wiggle>();
				if (wiggle != null)
				{
					// The wiggle fades to 0 over 5 seconds and is destroyed only when that tween
					// completes, so the screen settles gradually instead of snapping.
					DOTween.To(()=> wiggle.amplitude, x=> wiggle.amplitude = x, 0f, 5f).OnComplete(delegate()
					{
						Destroy(Core.CamMain.GetComponent<PP_Wiggle>());
					});
				}
			}
			if (this.type == CharacterEffectType.burn)
			{
			}
			if (this.type == CharacterEffectType.protectionFromPoison)
			{
				this.character.poisonImmunity = false;
			}
			if (this.type == CharacterEffectType.protectionFromGas)
			{
				this.character.gasImmunity = false;
			}
			removeIcon();
		}
		Destroy(this);
	}

	private void Update()
	{
		// A duration of zero means the effect lasts until other code removes it.
		if (this.duration != 0f)
		{
			this.timeElapsed += 1f * Time.deltaTime;
			if (this.icon != null)
			{
				// The icon fills by the elapsed share: 3 of 10 seconds gives 0.3.
				this.icon.timeIndicator.clipTopRight = new Vector2(1f, this.timeElapsed / this.duration);
			}
			if (this.timeElapsed >= this.duration)
			{
				CharacterEffects characterEffects = base.GetComponent<CharacterEffects>();
				if (characterEffects != null)
				{
					// The effect leaves the list before remove destroys it, so the list never
					// holds a destroyed component from this path.
					characterEffects.activeEffects.Remove(this);
				}
				this.remove();
			}
		}
	}

	/// <summary>
	/// Also hides the item popup when it is showing an effect, so the popup does not stay open for
	/// an icon that is gone. repositionIcons runs even when there was no icon.
	/// </summary>
	public void removeIcon()
	{
		if (this.icon != null)
		{
			Core.Skillbar.effectIcons.Remove(this.icon);
			if (Core.inventoryController.itemPopup.type == ItemPopup.Type.effect)
			{
				Core.inventoryController.itemPopup.hide();
			}
			Destroy(this.icon.gameObject);
		}
		Core.Skillbar.repositionIcons();
	}
}
