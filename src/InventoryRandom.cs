/*
 * Fills the Inventory on the same object with random items, once, from preset lists. Start calls
 * randomize only outside locations (or when the object is excluded from the difficulty
 * randomizer), only if nothing has been spawned yet and only if the object has no NPC. randomize
 * places one rolled item for each spawnOnlyOneItem preset and pools the entries of the other
 * presets into permittedItems. spawnItems then rolls each pooled entry. SaveState stores and
 * restores spawnedItems, so a loaded inventory is not filled again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryRandom : MonoBehaviour
{
	public class SaveState
	{
		public bool spawned;

		public SaveState()
		{
		}

		public SaveState(InventoryRandom inventoryRandom)
		{
			spawned = inventoryRandom.spawnedItems;
		}

		public void loadValues(InventoryRandom inventoryRandom)
		{
			inventoryRandom.spawnedItems = spawned;
		}
	}

	private Inventory inventory;

	public List<PermittedItem> permittedItems = new List<PermittedItem>();

	public List<InventoryRandomPreset> presets = new List<InventoryRandomPreset>();

	public bool inLocation;

	public bool disabled;

	public bool excludeFromDifficultyRandomizer;

	public bool spawnedItems;

	private void Awake()
	{
		inventory = GetComponent<Inventory>();
	}

	private void Start()
	{
		// Equivalent to: not in a location, or excluded from the difficulty randomizer.
		if ((!inLocation || (inLocation && excludeFromDifficultyRandomizer)) && !spawnedItems && !GetComponent<NPC>())
		{
			randomize();
		}
	}

	public void randomize()
	{
		// Cleared first so that a repeat call does not add to the old pool; the pool is cleared
		// even when the call is disabled or a game is loading.
		permittedItems.Clear();
		if (disabled || Core.loadingGame)
		{
			return;
		}
		for (int i = 0; i < presets.Count; i++)
		{
			if (presets[i] == null)
			{
				continue;
			}
			if (presets[i].spawnOnlyOneItem)
			{
				PermittedItem onlyOneItem = getOnlyOneItem(i);
				// Nothing is placed when no entry passed its roll or the inventory is full.
				if (onlyOneItem != null && onlyOneItem.type != null && inventory.hasFreeSlots())
				{
					InvSlot nextFreeSlot = inventory.getNextFreeSlot();
					if (onlyOneItem.isRecipe)
					{
						nextFreeSlot.itemIsRecipe = true;
					}
					nextFreeSlot.createItem(onlyOneItem.type.type, UnityEngine.Random.Range(onlyOneItem.amountMin, onlyOneItem.amountMax), 1, InvItem.ModifierQuality.none, onlyOneItem.isRecipe);
				}
				continue;
			}
			for (int j = 0; j < presets[i].permittedItems.Count; j++)
			{
				permittedItems.Add(presets[i].permittedItems[j]);
			}
		}
		spawnItems();
	}

	/// <summary>
	/// Rolls each entry independently against its chance, then picks evenly among those that
	/// passed. For chances of 0.3 and 0.8, both pass about 24% of the time, and each is then picked
	/// half the time.
	/// </summary>
	private PermittedItem getOnlyOneItem(int presetId)
	{
		List<PermittedItem> passed = new List<PermittedItem>();
		for (int i = 0; i < presets[presetId].permittedItems.Count; i++)
		{
			PermittedItem permittedItem = presets[presetId].permittedItems[i];
			float roll = UnityEngine.Random.Range(0f, 1f);
			if (permittedItem.chance >= roll)
			{
				passed.Add(permittedItem);
			}
		}
		if (passed.Count == 0)
		{
			return null;
		}
		if (passed.Count == 1)
		{
			return passed[0];
		}
		// The integer Range excludes its maximum, so every passed index can be chosen.
		return passed[UnityEngine.Random.Range(0, passed.Count)];
	}

	public void spawnItems()
	{
		// Set before the disabled check, so a disabled inventory also counts as spawned.
		spawnedItems = true;
		if (disabled)
		{
			return;
		}
		for (int i = 0; i < permittedItems.Count; i++)
		{
			PermittedItem permittedItem = permittedItems[i];
			if (permittedItem == null || permittedItem.type == null)
			{
				continue;
			}
			float roll = UnityEngine.Random.Range(0f, 1f);
			if (!(permittedItem.chance >= roll) || inventory == null)
			{
				continue;
			}
			// Once the inventory is full, the remaining rolls still run but place nothing.
			InvSlot nextFreeSlot = inventory.getNextFreeSlot();
			if (nextFreeSlot != null)
			{
				if (permittedItem.isRecipe)
				{
					nextFreeSlot.itemIsRecipe = true;
				}
				InvItemClass invItemClass = nextFreeSlot.createItem(permittedItem.type.gameObject.name, UnityEngine.Random.Range(permittedItem.amountMin, permittedItem.amountMax), 1, InvItem.ModifierQuality.none, permittedItem.isRecipe);
				if (invItemClass != null)
				{
					// Durability falls between 70% and 100% of the maximum; a maximum of 200 gives
					// 140 to 200.
					invItemClass.durability = invItemClass.baseClass.maxDurability * UnityEngine.Random.Range(0.7f, 1f);
				}
			}
		}
	}
}
