using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One stack of one item type in one inventory slot. An object with no baseClass is an empty slot.
/// durability is absolute, from 0 to baseClass.maxDurability, blended over the whole stack. Not
/// serialized with its slot: inventories keep items through their templates and SaveState.
/// </summary>
public class InvItemClass
{
	public string type;
	public int amount;
	public float durability;
	public InvItem baseClass;
	public InvSlot slot;
	public UIInvItem UIInvItem;
	public bool activated;
	public float timeDeactivated;
	public bool shouldBeActive;
	public int ammo;
	public int usedRecipe;
	public bool isRecipe;
	public string recipeFor;
	public InvItem.ModifierQuality quality;
	public List<InvItemModifier> modifiers = new List<InvItemModifier> ();
	public string modifierValueString = string.Empty;
	public int timeSeen;

	public InvItemClass ()
	{
	}

	// The copy keeps slot and UIInvItem: swapping reads the origin slot from the held copy, and the
	// held copy carries the original icon.
	public InvItemClass (InvItemClass source)
	{
		type = source.type;
		amount = source.amount;
		durability = source.durability;
		baseClass = source.baseClass;
		slot = source.slot;
		UIInvItem = source.UIInvItem;
		activated = source.activated;
		timeDeactivated = source.timeDeactivated;
		shouldBeActive = source.shouldBeActive;
		ammo = source.ammo;
		usedRecipe = source.usedRecipe;
		isRecipe = source.isRecipe;
		recipeFor = source.recipeFor;
		quality = source.quality;
		modifiers = new List<InvItemModifier> (source.modifiers);
		modifierValueString = source.modifierValueString;
		timeSeen = source.timeSeen;
	}

	/// <summary>
	/// durability is a fraction of the type's maxDurability, so 1 is a new item.
	/// </summary>
	public InvItemClass (string type, float durability, int amount, InvItem.ModifierQuality quality, bool isRecipe)
	{
		this.type = type;
		this.amount = amount;
		this.isRecipe = isRecipe;
		if (isRecipe) {
			recipeFor = type;
		}
		baseClass = Core.itemDB.getItem (type, false);
		if (baseClass != null) {
			this.durability = baseClass.maxDurability * durability;
		}
		setQuality (quality);
	}

	/// <summary>
	/// random picks one of veryBad..veryGood. Any quality but none gives one modifier, on damage for
	/// weapons and on durability otherwise, and the quality word shown before the name.
	/// </summary>
	void setQuality (InvItem.ModifierQuality _quality)
	{
		if (_quality == InvItem.ModifierQuality.random) {
			_quality = (InvItem.ModifierQuality)(UnityEngine.Random.Range (1, 5) * 10);
		}
		quality = _quality;
		if (quality == InvItem.ModifierQuality.none || baseClass == null) {
			return;
		}
		int step = (int)quality / 10 - 1;
		InvItemModifier modifier = new InvItemModifier ();
		modifier.type = baseClass.damage > 0 ? InvItemModifier.Type.damage : InvItemModifier.Type.durability;
		modifier.strengthType = new InvItemModifier.Strength[] { InvItemModifier.Strength.minusHigh, InvItemModifier.Strength.minusLow, InvItemModifier.Strength.plusLow, InvItemModifier.Strength.plusHigh } [step];
		modifier.strength = new float[] { -0.3f, -0.1f, 0.1f, 0.3f } [step];
		modifiers.Add (modifier);
		modifierValueString = Language.Get (quality.ToString (), "Modifiers");
	}

	public static bool isNull (InvItemClass item)
	{
		return item == null || item.baseClass == null;
	}

	/// <summary>
	/// Durability of stack once addedAmount new units at full durability join it. Call it before
	/// amount grows.
	/// </summary>
	public static float getStackedDurability (InvItemClass stack, int addedAmount)
	{
		return (stack.durability * stack.amount + stack.baseClass.maxDurability * addedAmount) / (stack.amount + addedAmount);
	}

	public static float getStackedDurability (InvItemClass stack, InvItemClass incoming)
	{
		return getStackedDurability (stack, incoming, incoming.amount);
	}

	/// <summary>
	/// Durability of stack once moved units of incoming join it.
	/// </summary>
	public static float getStackedDurability (InvItemClass stack, InvItemClass incoming, int moved)
	{
		return (stack.durability * stack.amount + incoming.durability * moved) / (stack.amount + moved);
	}

	public static InvItemClass getInvItemOfHighestDurability (List<InvItemClass> items)
	{
		InvItemClass highest = null;
		for (int i = 0; i < items.Count; i++) {
			if (highest == null || items [i].durability > highest.durability) {
				highest = items [i];
			}
		}
		return highest;
	}

	/// <summary>
	/// Links the item to its slot. A loaded item only has its type, so its definition is looked up
	/// here.
	/// </summary>
	public void initialize (InvSlot _slot)
	{
		slot = _slot;
		if (baseClass == null && !string.IsNullOrEmpty (type)) {
			baseClass = Core.itemDB.getItem (type, false);
		}
		if (baseClass != null) {
			baseClass.initializeBase ();
		}
	}

	/// <summary>
	/// An item entering a slot starts without an icon: one carried over by a copy belongs to the
	/// slot it came from. createItem builds a new one while the inventory is open.
	/// </summary>
	public void onCreated ()
	{
		UIInvItem = null;
	}

	public void refresh ()
	{
		if (UIInvItem != null && !isNull (this)) {
			UIInvItem.refresh (this);
		}
	}

	/// <summary>
	/// Empties the item but keeps the object, its slot and its icon, which a held copy may still use.
	/// </summary>
	public void clear ()
	{
		type = string.Empty;
		baseClass = null;
		amount = 0;
		durability = 0;
		activated = false;
		shouldBeActive = false;
		ammo = 0;
		isRecipe = false;
		recipeFor = null;
		quality = InvItem.ModifierQuality.none;
		modifiers = new List<InvItemModifier> ();
		modifierValueString = string.Empty;
		timeSeen = 0;
	}

	/// <summary>
	/// At 0 the slot is emptied and the icon removed. An already empty item is left alone.
	/// </summary>
	public void removeAmount (int _amount)
	{
		if (isNull (this)) {
			return;
		}
		amount -= _amount;
		if (amount > 0) {
			refresh ();
		} else if (slot != null && slot.invItem == this) {
			slot.removeItem ();
		} else {
			if (UIInvItem != null) {
				UIInvItem.despawn ();
			}
			clear ();
		}
	}

	/// <summary>
	/// At 0 durability one unit breaks; the rest of a stack goes on at full durability. Items
	/// without durability do not wear.
	/// </summary>
	public void drainDurability (float points)
	{
		if (isNull (this) || !baseClass.hasDurability) {
			return;
		}
		durability -= points;
		if (durability > 0) {
			refresh ();
			return;
		}
		if (!string.IsNullOrEmpty (baseClass.onBrokenText)) {
			Core.Player.displayMessage (Language.Get (baseClass.onBrokenText, "UI"));
		}
		if (!string.IsNullOrEmpty (baseClass.destroySound)) {
			AudioController.Play (baseClass.destroySound);
		}
		durability = baseClass.maxDurability;
		removeAmount (1);
	}

	public void repair ()
	{
		durability = baseClass.maxDurability;
		refresh ();
	}

	/// <summary>
	/// Switching either way starts the inventory's refresh loop, which drains an active item and
	/// regenerates an inactive one.
	/// </summary>
	public void switchActive (bool on)
	{
		if (isNull (this) || activated == on) {
			return;
		}
		activated = on;
		string sound = on ? baseClass.activateSound : baseClass.deactivateSound;
		if (!string.IsNullOrEmpty (sound)) {
			AudioController.Play (sound);
		}
		if (!on) {
			timeDeactivated = Time.time;
		}
		if (slot != null && slot.inventory != null) {
			slot.inventory.RefreshingItems = true;
		}
	}

	/// <summary>
	/// After a load or start: an item switched on, or one still regenerating, restarts the loop.
	/// </summary>
	public void checkForActiveSwitches ()
	{
		if (activated) {
			shouldBeActive = true;
		}
		if ((activated || (baseClass.regeneratesWhenInactive && durability < baseClass.maxDurability)) && slot != null && slot.inventory != null) {
			slot.inventory.RefreshingItems = true;
		}
	}

	public void deactivateSwitches (string _type, bool all)
	{
		if (activated && (all || type == _type)) {
			switchActive (false);
		}
	}

	/// <summary>
	/// A map opens the map. Anything else applies its effects to the player, and a consumable uses
	/// up one unit.
	/// </summary>
	public void use ()
	{
		if (baseClass.isMap) {
			Core.Map.openClose ();
			return;
		}
		if (baseClass.effects != null) {
			for (int i = 0; i < baseClass.effects.Count; i++) {
				Core.Player.effects.activate (baseClass.effects [i]);
			}
		}
		if (baseClass.categories.Contains (InvItem.Category.consumable)) {
			removeAmount (1);
		}
	}

	public void learnRecipe ()
	{
		CraftingRecipes recipes = Core.itemDB.getRecipes (type, false);
		if (recipes != null) {
			Core.Player.recipes.Add (recipes);
			Core.Crafting.forceRepopulateCraftingMenu ();
		}
	}

	/// <summary>
	/// One unit's price in trader reputation.
	/// </summary>
	public int getSellValue ()
	{
		return isRecipe ? baseClass.recipeValue : baseClass.value;
	}

	/// <summary>
	/// Feeds one unit to the experience machine.
	/// </summary>
	public void consumeExp ()
	{
		Core.Player.gainExp ((int)(baseClass.expValue * Core.Player.expGainModifier));
		removeAmount (1);
		Core.UI.LevelingMenu.updateLiquid ();
	}

	public void setUISprite ()
	{
		UIInvItem.sprite.SetSprite (Core.inventoryController.invSprites, baseClass.iconType);
		UIInvItem.sprite.Build ();
	}

	[Serializable]
	public class SaveState
	{
		public int slotId;
		public string type;
		public int amount;
		public float durability;
		public int ammo;
		public bool isRecipe;
		public bool activated;
		public int timeSeen;
		public InvItem.ModifierQuality quality;
		public List<InvItemModifier> modifiers = new List<InvItemModifier> ();
		public string modifierValueString;

		public SaveState ()
		{
		}

		public SaveState (InvItemClass item, int slotId)
		{
			this.slotId = slotId;
			type = item.type;
			amount = item.amount;
			durability = item.durability;
			ammo = item.ammo;
			isRecipe = item.isRecipe;
			activated = item.activated;
			timeSeen = item.timeSeen;
			quality = item.quality;
			modifiers = new List<InvItemModifier> (item.modifiers);
			modifierValueString = item.modifierValueString;
		}

		/// <summary>
		/// baseClass is left to initialize, which the slot's createItem calls.
		/// </summary>
		public void loadValues (InvItemClass item)
		{
			item.type = type;
			item.amount = amount;
			item.durability = durability;
			item.ammo = ammo;
			item.isRecipe = isRecipe;
			item.recipeFor = isRecipe ? type : null;
			item.activated = activated;
			item.timeSeen = timeSeen;
			item.quality = quality;
			item.modifiers = new List<InvItemModifier> (modifiers);
			item.modifierValueString = modifierValueString;
		}
	}
}
